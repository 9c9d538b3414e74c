/*
 * Stand-in for the maker's package Aldavo.Labs.AspNetCore, which no registry serves: tells the
 * hosting environment from the environment variables an ASP.NET Core host reads.
 */
using System;

namespace Aldavo.Labs.AspNetCore;

public static class AspNetCoreApp
{
    /// <summary>
    /// ASPNETCORE_ENVIRONMENT, else DOTNET_ENVIRONMENT, else Production.
    /// </summary>
    internal static string EnvironmentName =>
        Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")
        ?? Environment.GetEnvironmentVariable("DOTNET_ENVIRONMENT")
        ?? "Production";

    /// <summary>
    /// True when the host runs in the Development environment.
    /// </summary>
    public static bool IsDevelopment() => string.Equals(EnvironmentName, "Development", StringComparison.OrdinalIgnoreCase);
}
