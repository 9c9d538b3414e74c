/*
 * Describes one JWT application user: its interface, its implementation and an optional
 * bearer-options callback. It derives the user kind from the implementation type, and the scheme
 * name from that kind. The builder uses the kind to choose how the scheme is registered and uses
 * the name as the default scheme.
 */
using System;
using System.Configuration;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Aldavo.Labs.Infrastructure.Web.Authentication.Interfaces;

namespace Aldavo.Labs.Infrastructure.Web.Authentication.Models;

internal class JwtApplicationUserDescriptor
{
    /// <summary>
    /// Consulted only for the manual kind; the other kinds have fixed scheme names.
    /// </summary>
    private readonly string? _schemaName;
    
    /// <summary>
    /// The kind is decided from this type, not from InterfaceType.
    /// </summary>
    public readonly Type     ClassType;
    public readonly Type     InterfaceType;
    
    /// <summary>
    /// Set after construction by the builder; null means no extra bearer configuration.
    /// </summary>
    public Action<JwtBearerOptions>? ConfigureBearerOptions;

    public JwtApplicationUserDescriptor(Type interfaceType, Type classType)
    {
        InterfaceType = interfaceType;
        ClassType     = classType;
    }

    /// <summary>
    /// Supplies the scheme name that only the manual kind needs.
    /// </summary>
    public JwtApplicationUserDescriptor(string schemaName, Type interfaceType, Type classType) : this(interfaceType, classType)
    {
        _schemaName = schemaName;
    }

    private static JwtApplicationUserType GetApplicationUserType(Type applicationUserType)
    {
        // Gea is checked first, so a class implementing both interfaces counts as a Gea user.
        if (typeof(IGeaIdentifiedUser).IsAssignableFrom(applicationUserType)) return JwtApplicationUserType.GeaIdentifiedUser;
        if (typeof(IJwtIdentifiedUser).IsAssignableFrom(applicationUserType)) return JwtApplicationUserType.JwtIdentifiedUser;
        // Anything else falls to the manual kind, which the builder rejects.
        return JwtApplicationUserType.ManualImplementation;
    }

    /// <summary>
    /// Recomputed by reflection on every access rather than stored.
    /// </summary>
    public JwtApplicationUserType UserType => GetApplicationUserType(ClassType);

    /// <summary>
    /// For example, a JwtIdentifiedUser class maps to Bearer. A manual class built with the
    /// two-argument constructor throws ConfigurationErrorsException here.
    /// </summary>
    public string SchemaName => UserType switch
    {
        JwtApplicationUserType.ManualImplementation => _schemaName ?? throw new ConfigurationErrorsException("No SchemaName has been defined"),
        JwtApplicationUserType.GeaIdentifiedUser    => "GeaIdentity.Scheme",
        JwtApplicationUserType.JwtIdentifiedUser    => "Bearer",
        _                                           => throw new ArgumentOutOfRangeException()
    };
}
