/*
 * Stand-in for the maker's package Aldavo.Labs.AspNetCore.EndpointRouting, which no registry serves:
 * how the endpoint controllers are registered.
 */
namespace Aldavo.Labs.AspNetCore.EndpointRouting.Configuration;

public enum EndpointRoutingMode
{
    /// <summary>
    /// Controllers without views
    /// </summary>
    Controller,

    /// <summary>
    /// Controllers with views
    /// </summary>
    ControllerMvc
}
