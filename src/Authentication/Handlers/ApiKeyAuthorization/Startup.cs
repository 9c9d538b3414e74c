/*
 * Extension method that registers an API-key authentication scheme handled by
 * ApiKeyAuthorizationHandler, filling its options with the scheme name before the caller's own
 * settings.
 */
namespace Aldavo.Labs.Infrastructure.Web.Authentication.Handlers.ApiKeyAuthorization;

using System;
using Microsoft.AspNetCore.Authentication;

public static class Startup
{
    /// <summary>
    /// Register a new API Key handler for authentication
    /// </summary>
    /// <param name="builder">AuthenticationBuilder from which retrieving the Authentication Services</param>
    /// <param name="name">Application-unique scheme name</param>
    /// <param name="configure">Callback used to configure scheme options</param>
    public static AuthenticationBuilder AddApiKeyAuthorization(
        this AuthenticationBuilder builder,
        string?                              name,
        Action<ApiKeyAuthorizationHandlerOptions> configure)
    {
        // Building Scheme
        return builder.AddScheme<ApiKeyAuthorizationHandlerOptions, ApiKeyAuthorizationHandler>(
            name,
            options =>
            {
                // Set the scheme name
                options.SchemaName = name;

                // Runs after SchemaName is set, so the callback can overwrite it. The whole lambda
                // runs when the options are built, not when this method is called.
                configure.Invoke(options);
            });
    }
}
