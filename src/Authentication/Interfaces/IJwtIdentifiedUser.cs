/*
 * Contract for a plain JWT application user: an IApplicationUser with nothing of its own, which
 * marks the Bearer kind for JwtApplicationUserDescriptor.
 */
namespace Aldavo.Labs.Infrastructure.Web.Authentication.Interfaces;

public interface IJwtIdentifiedUser : IApplicationUser
{
}
