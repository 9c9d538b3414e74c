/*
 * Stand-in for the maker's package Aldavo.Labs.AspNetCore.ConfigurationBuilder, which no registry
 * serves: binds a settings class from the section its FromConfiguration attribute names, composed
 * from appsettings.json, appsettings.{environment}.json and environment variables, and validates
 * its data annotations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Aldavo.Labs.AspNetCore.ConfigurationBuilder.Attributes;

namespace Aldavo.Labs.AspNetCore.ConfigurationBuilder;

public static class ComposedConfiguration
{
    /// <summary>
    /// Reads the sources anew on each call, so a changed file or variable is seen. Throws
    /// InvalidOperationException when a non-optional section is missing or the bound values break a
    /// data annotation.
    /// </summary>
    public static T GetConfigurationFor<T>() where T : class, new()
    {
        var attribute = typeof(T).GetCustomAttribute<FromConfigurationAttribute>()
                        ?? throw new InvalidOperationException($"{typeof(T).Name} has no FromConfiguration attribute");

        IConfigurationSection section = new Microsoft.Extensions.Configuration.ConfigurationBuilder()
                                        .SetBasePath(AppContext.BaseDirectory)
                                        .AddJsonFile("appsettings.json", optional: true)
                                        .AddJsonFile($"appsettings.{AspNetCoreApp.EnvironmentName}.json", optional: true)
                                        .AddEnvironmentVariables()
                                        .Build()
                                        .GetSection(attribute.Section);
        if (!section.Exists())
        {
            if (attribute.Optional) return new T();
            throw new InvalidOperationException($"Configuration section '{attribute.Section}' is missing");
        }

        T value = section.Get<T>() ?? new T();
        var errors = new List<ValidationResult>();
        if (!Validator.TryValidateObject(value, new ValidationContext(value), errors, validateAllProperties: true))
        {
            throw new InvalidOperationException($"Configuration section '{attribute.Section}' is invalid: "
                                                + string.Join("; ", errors.Select(e => e.ErrorMessage)));
        }
        return value;
    }

    /// <summary>
    /// Registers T as a singleton read through GetConfigurationFor on first use.
    /// </summary>
    public static IServiceCollection RegisterConfigurationFor<T>(this IServiceCollection services) where T : class, new()
        => services.AddSingleton(_ => GetConfigurationFor<T>());
}
