/*
 * Contract for a per-request user: an authentication flag plus an initialization step given the
 * HttpContext, with a generic variant that adds a typed Id.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Aldavo.Labs.Infrastructure.Web.Authentication.Interfaces;

public interface IApplicationUser
{
    // Check if the current application user is authenticated or not
    bool IsAuthenticated { get; }

    Task InitializeAsync(HttpContext context, CancellationToken cancellationToken = default);
}

public interface IApplicationUser<TPrimaryKey> : IApplicationUser
{
    TPrimaryKey Id { get; }
}
