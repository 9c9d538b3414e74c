/*
 * Lists the host's endpoints as the library describes them; open to anonymous callers.
 */
using Aldavo.Labs.AspNetCore.EndpointRouting;
using Aldavo.Labs.Infrastructure.Web.Builder;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Example.Endpoints.Catalog;

[AllowAnonymous]
public class Endpoints(InfrastructureBuilder infrastructure) : EndpointBase
{
    /// <summary>
    /// Lists every endpoint of the host.
    /// </summary>
    [HttpGet("endpoints")]
    public IActionResult HandleAsync() => Ok(infrastructure.AllEndpoints);
}
