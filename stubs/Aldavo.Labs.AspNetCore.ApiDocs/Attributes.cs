/*
 * Stand-in for the maker's package Aldavo.Labs.AspNetCore.ApiDocs, which no registry serves: the
 * attributes that place an endpoint in the API documentation.
 */
using System;

namespace Aldavo.Labs.AspNetCore.ApiDocs.Attributes;

/// <summary>
/// The documentation section of an endpoint handler.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class ApiDocsSectionAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

/// <summary>
/// The documentation tag of an endpoint handler.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class ApiDocsTagAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

/// <summary>
/// The API version of an endpoint class: "2" routes it under v2.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public class ApiVersionAttribute(string version) : Attribute
{
    public string Version { get; } = version;

    public override string ToString() => Version;
}
