/*
 * The API-key signed-in caller: answers with the scheme that its principal carries.
 */
using System.Security.Claims;
using Aldavo.Labs.AspNetCore.EndpointRouting;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Example.Endpoints.ApiKey;

[Authorize(AuthenticationSchemes = "ApiKey")]
public class Me : EndpointBase
{
    /// <summary>
    /// Reports the API-key scheme of the request.
    /// </summary>
    [HttpGet("me")]
    public IActionResult HandleAsync() => Ok(new { Scheme = User.FindFirst(ClaimTypes.Authentication)?.Value });
}
