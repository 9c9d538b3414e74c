/*
 * Registers the exception middleware services and checks features against the constructor's flags.
 * HasFeature uses HasFlag, so a combined value is true only when every bit in it is enabled.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Aldavo.Labs.AspNetCore.Middlewares.ExceptionsMiddleware;
using Aldavo.Labs.Infrastructure.Web.Enums;

namespace Aldavo.Labs.Infrastructure.Web.Builder;

public partial class InfrastructureBuilder
{
    /// <summary>
    /// Add the Exception Middleware
    /// </summary>
    private InfrastructureBuilder AddExceptionMiddleware(IServiceCollection services)
    {
        services.AddExceptionMiddleware(
            
        );
        return this;
    }

    /// <summary>
    /// Check whether the given feature is enabled in the Builder.
    /// </summary>
    public bool HasFeature(WebFeature feature)
        => _webFeatures.HasFlag(feature);
}
