/*
 * Names the kinds of application user: manual implementation, GEA identity based, or plain JWT.
 * The members take the implicit values 0, 1 and 2 in declaration order.
 */
namespace Aldavo.Labs.Infrastructure.Web.Authentication.Models;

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
