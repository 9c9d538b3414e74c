/*
 * Holds the request's ClaimsPrincipal once initialized and reports authentication from it. Before
 * InitializeAsync runs, Claims is null and IsAuthenticated is false.
 */
namespace Aldavo.Labs.Infrastructure.Web.Authentication.ApplicationUser;

using System;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Aldavo.Labs.Infrastructure.Web.Authentication.Interfaces;

public class JwtIdentifiedUser : IJwtIdentifiedUser
{
    protected ClaimsPrincipal? Claims { get; set; }

    // Check if the current user is authenticated
    [System.Diagnostics.CodeAnalysis.MemberNotNullWhen(true, nameof(Claims))]
    public bool IsAuthenticated => Claims?.Identity?.IsAuthenticated == true;

    public Task InitializeAsync(HttpContext context, CancellationToken cancellationToken = default)
    {
        // Initialization is allowed once per instance: a second call throws because Claims is
        // already set.
        if (Claims != null)
        {
            throw new InvalidOperationException(
                $"{nameof(JwtIdentifiedUser)} could be initialize once only");
        }

        // Copy all the claims from the current context
        Claims = context.User;
        return Task.CompletedTask;
    }
}
