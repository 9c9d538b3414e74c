/*
 * Stand-in for the maker's package Aldavo.Labs.AspNetCore.Abstractions, which no registry serves:
 * a base class that keeps the request's service provider, and its marker interface.
 */
using System;

namespace Aldavo.Labs.AspNetCore.Abstractions;

/// <summary>
/// Marks an object that keeps a service provider.
/// </summary>
public interface IServiceResolver
{
}

public class ServiceResolver : IServiceResolver
{
    /// <summary>
    /// The provider the object was created with.
    /// </summary>
    private readonly IServiceProvider _provider;

    public ServiceResolver(IServiceProvider provider)
    {
        _provider = provider;
    }
}
