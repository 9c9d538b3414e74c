/*
 * Holds one documented address of an endpoint and the HTTP methods it accepts; both start empty
 * rather than null.
 */
using System;
using System.Collections.Generic;

namespace Aldavo.Labs.Infrastructure.Web.Models;

public class InfrastructureEndpointUrl
{
    /// <summary>
    ///     The allowed HTTP methods of the endpoint
    /// </summary>
    public IEnumerable<string> AllowedMethods { get; set; } = Array.Empty<string>();
    
    /// <summary>
    ///     The relative URL of the endpoint
    /// </summary>
    public string Url { get; set; } = string.Empty;
}
