/*
 * Throws on every call, to show the exception middleware's 500 answer; open to anonymous callers.
 */
using Aldavo.Labs.AspNetCore.EndpointRouting;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Example.Endpoints.Failures;

[AllowAnonymous]
public class Throw : EndpointBase
{
    /// <summary>
    /// Always fails with an unhandled exception.
    /// </summary>
    [HttpGet("throw")]
    public IActionResult HandleAsync() => throw new InvalidOperationException("The example endpoint always fails");
}
