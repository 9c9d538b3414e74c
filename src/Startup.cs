/*
 * Registers shared web features in two ordered phases. An AddLabsInfrastructure overload fills in
 * defaults, builds an InfrastructureBuilder, registers it as a singleton and lets it register
 * services. UseLabsInfrastructure later resolves that same instance to choose which middleware to
 * add and how controllers are mapped.
 */
using Invio.Extensions.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Aldavo.Gea.Identity.Model;
using Aldavo.Labs.AspNetCore.ApiDocs;
using Aldavo.Labs.AspNetCore.Cors;
using Aldavo.Labs.AspNetCore.Middlewares.ExceptionsMiddleware;
using Aldavo.Labs.AspNetCore.Middlewares.SecurityHeaders;
using Aldavo.Labs.Infrastructure.Web.Authentication;
using Aldavo.Labs.Infrastructure.Web.Builder;
using Aldavo.Labs.Infrastructure.Web.Enums;
using System;
using System.Linq;

namespace Aldavo.Labs.Infrastructure.Web;

public static class Startup
{
    /// <summary>
    ///     Apply labs infrastructure to the application builder
    /// </summary>
    /// <param name="applicationBuilder">Application builder instance</param>
    /// <returns>
    ///     Instance of <see cref="IApplicationBuilder" />
    /// </returns>
    public static IApplicationBuilder UseLabsInfrastructure(this IApplicationBuilder applicationBuilder)
    {
        // Throws when no AddLabsInfrastructure overload has registered the builder beforehand.
        var builder = applicationBuilder.ApplicationServices.GetRequiredService<InfrastructureBuilder>();

        // Apply production settings
        if (builder.HasFeature(WebFeature.ApiDocs)) applicationBuilder.UseApiDocs();
        if (builder.HasFeature(WebFeature.SecurityHeaders)) applicationBuilder.UseSecurityHeadersMiddleware();
        // Localization is switched on by having any cultures, not by a feature flag. The first
        // culture becomes the default, and all of them are accepted for formatting and UI text:
        // en-US then fr-FR gives default en-US with both supported. The chosen culture is also
        // written to the response headers.
        if (builder.SupportedLocalizationCultures.Any())
            applicationBuilder.UseRequestLocalization(new RequestLocalizationOptions
                {
                    ApplyCurrentCultureToResponseHeaders = true
                }
                .SetDefaultCulture(
                    builder.SupportedLocalizationCultures
                        .First()
                )
                .AddSupportedCultures(
                    builder.SupportedLocalizationCultures
                        .ToArray()
                )
                .AddSupportedUICultures(
                    builder.SupportedLocalizationCultures
                        .ToArray()
                )
            );


        // Routing is added before CORS, exception handling and authentication so that the
        // middleware after it can see the selected endpoint.
        if (builder.HasFeature(WebFeature.EndpointRouting)) applicationBuilder.UseRouting();
        if (builder.HasFeature(WebFeature.CorsPolicy)) applicationBuilder.UseCorsPolicy();
        // Being registered after routing and CORS, it only wraps middleware added later in the
        // pipeline.
        if (builder.HasFeature(WebFeature.CatchExceptionMiddleware))
            applicationBuilder.UseExceptionMiddleware();

        // Apply authentication
        if (!builder.IsUsingAuthentication)
        {
            // Apply endpoints
            if (applicationBuilder is IEndpointRouteBuilder endpointRouteBuilder)
                endpointRouteBuilder.MapControllers();
            // Without authentication, controllers are mapped with no authorization requirement and
            // none of the middleware below is added. Mapping happens only when the app builder is
            // also an endpoint route builder, as WebApplication is.
            return applicationBuilder;
        }

        // Authentication must precede authorization so the user is known when policies are
        // checked; ApplicationUserMiddleware runs after both.
        applicationBuilder
            .UseAuthentication()
            .UseAuthorization();
        applicationBuilder.UseMiddleware<ApplicationUserMiddleware>();

        // Apply endpoints
        if (!(applicationBuilder is IEndpointRouteBuilder endpointBuilder))
            return applicationBuilder;

        var controllerActionBuilder = endpointBuilder.MapControllers();
        // Makes every controller endpoint require authorization unless an endpoint opts out; this
        // applies only on the authenticated path.
        if (builder.RequireEndpointAuthorizationByDefault)
            controllerActionBuilder.RequireAuthorization();


        return applicationBuilder;
    }

    /// <summary>
    ///     Apply the default labs infrastructure
    /// </summary>
    /// <param name="services">Service collection</param>
    /// <returns>
    ///     Instance of <see cref="IServiceCollection" />
    /// </returns>
    public static IServiceCollection AddLabsInfrastructure(this IServiceCollection services)
    {
        // Uses a callback that changes nothing, then all features.
        return services.AddLabsInfrastructure(_ => { });
    }

    /// <summary>
    ///     Apply the labs infrastructure with custom builder
    /// </summary>
    /// <param name="services">Service collection</param>
    /// <param name="configure">Configure cours and others features</param>
    /// <returns>
    ///     Instance of <see cref="IServiceCollection" />
    /// </returns>
    public static IServiceCollection AddLabsInfrastructure(
        this IServiceCollection services,
        Action<InfrastructureBuilder> configure
    )
    {
        // Every WebFeature flag is enabled before the caller's settings apply.
        return services.AddLabsInfrastructure(WebFeature.All, configure);
    }

    /// <summary>
    ///     Apply the labs infrastructure with custom features and custom builder
    /// </summary>
    /// <param name="services">Service collection</param>
    /// <param name="features">Features that are enabled</param>
    /// <param name="configure">Configure cours and others features</param>
    /// <returns>
    ///     A <see cref="IServiceCollection" /> collection instance
    /// </returns>
    public static IServiceCollection AddLabsInfrastructure(
        this IServiceCollection services,
        WebFeature features,
        Action<InfrastructureBuilder> configure
    )
    {
        // The callback runs before registration, so its settings are already on the instance that
        // the registration step and UseLabsInfrastructure later read.
        var infrastructureBuilder = new InfrastructureBuilder(features);
        configure.Invoke(infrastructureBuilder);

        return services.AddLabsInfrastructure(infrastructureBuilder);
    }

    /// <summary>
    ///     Apply the labs infrastructure with custom infrastructure builder
    /// </summary>
    /// <param name="services">Service collection</param>
    /// <param name="builder">Custom infrastructure builder instance</param>
    /// <returns>
    ///     A <see cref="IServiceCollection" /> collection instance
    /// </returns>
    public static IServiceCollection AddLabsInfrastructure(
        this IServiceCollection services,
        InfrastructureBuilder builder
    )
    {
        // Registers this exact instance so UseLabsInfrastructure resolves the configured builder,
        // not a new one.
        services.AddSingleton(builder);
        services.AddHttpContextAccessor();

        builder.BuildInfrastructure(services);

        return services;
    }
}
