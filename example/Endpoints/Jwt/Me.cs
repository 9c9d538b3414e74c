/*
 * The JWT signed-in user: answers whether the request's IJwtIdentifiedUser is authenticated.
 */
using Aldavo.Labs.AspNetCore.EndpointRouting;
using Aldavo.Labs.Infrastructure.Web.Authentication.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Example.Endpoints.Jwt;

[Authorize(AuthenticationSchemes = "Bearer")]
public class Me(IJwtIdentifiedUser user) : EndpointBase
{
    /// <summary>
    /// Reports the JWT user of the request.
    /// </summary>
    [HttpGet("me")]
    public IActionResult HandleAsync() => Ok(new { user.IsAuthenticated });
}
