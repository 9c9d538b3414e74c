/*
 * A test endpoint class, routed by its namespace below the tests' endpoints namespace.
 */
using Microsoft.AspNetCore.Mvc;
using Aldavo.Labs.AspNetCore.EndpointRouting;

namespace Aldavo.Labs.Infrastructure.Web.Tests.Endpoints.UserProfiles;

public class ListProfiles : EndpointBase
{
    /// <summary>
    /// Lists the profiles.
    /// </summary>
    [HttpGet("list")]
    public IActionResult HandleAsync() => Ok(new[] { "ada", "grace" });
}
