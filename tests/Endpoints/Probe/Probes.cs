/*
 * The tests' endpoint classes below Endpoints.Probe, served at /v1/probe/{template}: one per kind
 * of request user, one for JSON bodies, one that throws, and one carrying the docs attributes.
 */
using System;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Aldavo.Labs.AspNetCore.ApiDocs.Attributes;
using Aldavo.Labs.AspNetCore.EndpointRouting;
using Aldavo.Labs.Infrastructure.Web.Authentication.Interfaces;

namespace Aldavo.Labs.Infrastructure.Web.Tests.Endpoints.Probe;

/// <summary>
/// Endpoint classes the tests call through TestServer, each with one HandleAsync handler whose
/// route attribute gives the last path segment. The user probes take an identified-user interface
/// by constructor injection and return its values, so tests read the resolved results straight from
/// the JSON body. Class attributes such as Authorize, AllowAnonymous and ApiVersion decide which
/// schemes and routes apply.
/// </summary>
[Authorize]
public class JwtProbe(IJwtIdentifiedUser user) : EndpointBase
{
    [HttpGet("jwt")]
    public IActionResult HandleAsync() => Ok(user.IsAuthenticated);
}

public class GeaProbe(IGeaIdentifiedUser user) : EndpointBase
{
    [HttpGet("gea")]
    public IActionResult HandleAsync() => Ok(new { user.Id, user.DeviceId, user.CustomersId, user.GestoCampaignsId, user.OrdersId });
}

public class GeaAccountProbe(IGeaIdentifiedUser user) : EndpointBase
{
    [HttpGet("gea/account")]
    public IActionResult HandleAsync() => Ok(user.YardAccount);
}

/// <summary>
/// Limited to the ApiKey scheme, so only an API key signs a caller in here.
/// </summary>
[Authorize(AuthenticationSchemes = "ApiKey")]
public class ApiKeyProbe : EndpointBase
{
    [HttpGet("api-key")]
    public IActionResult HandleAsync() => Ok(User.FindFirst(ClaimTypes.Authentication)?.Value);
}

/// <summary>
/// AllowAnonymous keeps this probe open even when the host requires authorization by default.
/// </summary>
[AllowAnonymous]
public class JsonProbe : EndpointBase
{
    [HttpGet("json")]
    public IActionResult HandleAsync() => Ok(new Person { FirstName = "Ada" });
}

/// <summary>
/// Person is both the body the JSON tests serialize and the plain class InfrastructureEndpoint
/// refuses.
/// </summary>
public class Person
{
    public string? FirstName { get; set; }
    /// <summary>
    /// LastName is left null by JsonProbe, so null-value settings show up in the output.
    /// </summary>
    public string? LastName  { get; set; }
}

/// <summary>
/// The exception is left uncaught, so it reaches the host's exception handling, or the test client
/// when that feature is off.
/// </summary>
public class ThrowProbe : EndpointBase
{
    [HttpGet("throw")]
    public IActionResult HandleAsync() => throw new InvalidOperationException("probe failure");
}

/// <summary>
/// Version 2 moves the routes under /v2, and the summary and docs attributes are what
/// InfrastructureEndpoint reports.
/// </summary>
[ApiVersion("2")]
public class DescribedProbe : EndpointBase
{
    /// <summary>
    /// Describes itself.
    /// </summary>
    [HttpGet("described")]
    [HttpPost("described/{id}")]
    [ApiDocsSection("Probes")]
    [ApiDocsTag("Described")]
    public IActionResult HandleAsync() => Ok();
}
