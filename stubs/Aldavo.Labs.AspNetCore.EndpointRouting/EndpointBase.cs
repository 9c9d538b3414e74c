/*
 * Stand-in for the maker's package Aldavo.Labs.AspNetCore.EndpointRouting, which no registry serves:
 * the base of a host's endpoint classes, each an MVC controller with one public HandleAsync.
 */
using Microsoft.AspNetCore.Mvc;

namespace Aldavo.Labs.AspNetCore.EndpointRouting;

/// <summary>
/// Routed by namespace through AddEndpointRoutingControllers.
/// </summary>
public abstract class EndpointBase : Controller
{
}
