/*
 * Stand-in for the maker's package Aldavo.Labs.AspNetCore.ConfigurationBuilder, which no registry
 * serves: names the configuration section a settings class is bound from.
 */
using System;

namespace Aldavo.Labs.AspNetCore.ConfigurationBuilder.Attributes;

[AttributeUsage(AttributeTargets.Class)]
public class FromConfigurationAttribute(string section) : Attribute
{
    /// <summary>
    /// The configuration section, such as "Jwt".
    /// </summary>
    public string Section { get; } = section;

    /// <summary>
    /// When true, a missing section gives the class's defaults instead of an error.
    /// </summary>
    public bool Optional { get; set; }
}
