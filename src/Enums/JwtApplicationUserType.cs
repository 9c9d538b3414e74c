/*
 * Kinds of application user, numbered 0, 1 and 2 in declaration order: manual implementation, GEA
 * identity based user, and plain JWT user.
 */
namespace Aldavo.Labs.Infrastructure.Web.Enums;

public enum JwtApplicationUserType
{
    /// <summary>
    /// Class that manually implements such kind of application user
    /// </summary>
    ManualImplementation,

    /// <summary>
    /// Class that implements the UserIdentified using the GEA.OIDC Identity Framework
    /// </summary>
    GeaIdentifiedUser,

    /// <summary>
    /// Simple JWT application user, without any custom logic
    /// </summary>
    JwtIdentifiedUser
}
