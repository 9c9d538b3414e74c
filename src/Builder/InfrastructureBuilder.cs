/*
 * Collects the web host's settings through chained calls and turns them into service
 * registrations. The ApiDocs part keeps a settings object and an optional callback, and merges
 * them only when docs are registered. The authentication part records JWT user types and API-key
 * schemes as flag bits plus lists. AddAuthenticationStrategies then registers one bearer scheme
 * per JWT descriptor and one handler scheme per API key. The Use and Configure calls only store
 * state, so they have to run before BuildInfrastructure reads it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Invio.Extensions.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.IdentityModel.Tokens;
using System.Security;
using Aldavo.Gea.Identity.JwtBearer;
using Aldavo.Labs.AspNetCore;
using Aldavo.Labs.AspNetCore.ApiDocs;
using Aldavo.Labs.AspNetCore.ApiDocs.Configuration;
using Aldavo.Labs.AspNetCore.ConfigurationBuilder;
using Aldavo.Labs.AspNetCore.Cors;
using Aldavo.Labs.AspNetCore.EndpointRouting;
using Aldavo.Labs.AspNetCore.EndpointRouting.Configuration;
using Aldavo.Labs.AspNetCore.Middlewares.ExceptionsMiddleware;
using Aldavo.Labs.AspNetCore.Middlewares.SecurityHeaders;
using Aldavo.Labs.Infrastructure.Web.Authentication;
using Aldavo.Labs.Infrastructure.Web.Authentication.Handlers.ApiKeyAuthorization;
using Aldavo.Labs.Infrastructure.Web.Authentication.Interfaces;
using Aldavo.Labs.Infrastructure.Web.Authentication.Models;
using Aldavo.Labs.Infrastructure.Web.Authentication.ApplicationUser;
using Microsoft.AspNetCore.Mvc;
using Aldavo.Labs.Infrastructure.Web.Enums;
using Aldavo.Labs.Infrastructure.Web.Models;
using Aldavo.Labs.Services.Serializer.JsonSerializer;
using Aldavo.Labs.Services.Serializer.JsonSerializer.Options;

namespace Aldavo.Labs.Infrastructure.Web.Builder;

public partial class InfrastructureBuilder
{
    
    #region ApiDocs
    
    /// <summary>
    /// Base settings passed in directly; while null, a fresh default instance is created at
    /// registration time.
    /// </summary>
    private ApiDocsSettings? _apiDocsSettings;
    
    /// <summary>
    /// Applied after the base settings are chosen, so it can override values that were passed to
    /// the other overload.
    /// </summary>
    private Action<ApiDocsSettings>? _configureApiDocs;
    
    public InfrastructureBuilder ConfigureApiDocs(ApiDocsSettings settings)
    {
        // A later call replaces the stored settings; calls are not merged.
        _apiDocsSettings = settings;
        return this;
    }
    
    public InfrastructureBuilder ConfigureApiDocs(Action<ApiDocsSettings> configure)
    {
        // Only the last callback is kept; an earlier one is dropped, not chained.
        _configureApiDocs = configure;
        return this;
    }
    
    protected ApiDocsSettings GetApiDocsSettings()
    {
        // The callback runs on whichever instance is chosen here, so both overloads can be
        // combined.
        ApiDocsSettings settingsBase = _apiDocsSettings ?? new ApiDocsSettings();
        _configureApiDocs?.Invoke(settingsBase);
        return settingsBase;
    }
    
    private InfrastructureBuilder AddApiDocs(IServiceCollection services)
    {
        // Settings are read at this moment, so ConfigureApiDocs calls made after
        // BuildInfrastructure have no effect on the docs.
        services.AddApiDocs(GetApiDocsSettings());
        return this;
    }
    
    #endregion

    #region AuthenticationStrategies

    /// <summary>
    /// Starts at the enum's zero value and only gains bits through the Use calls;
    /// AddAuthenticationStrategies does nothing while it equals None.
    /// </summary>
    private WebAuthenticationStrategy _webAuthenticationStrategies;

    /// <summary>
    /// One entry per UseJwtAuthentication call, kept in call order; the first entry decides the
    /// default scheme.
    /// </summary>
    private readonly List<JwtApplicationUserDescriptor> _jwtAuthenticationDescriptors = new();
    /// <summary>
    /// Keyed by scheme name, so a second UseApiKeyAuthentication with the same name makes
    /// Dictionary.Add throw ArgumentException.
    /// </summary>
    private readonly Dictionary<string,Action<ApiKeyAuthorizationHandlerOptions>> _apiKeysAuthenticationOptions = new();

    public bool IsUsingAuthentication => _webAuthenticationStrategies != WebAuthenticationStrategy.None;

    public bool RequireEndpointAuthorizationByDefault { get; private set; } = false;

    public InfrastructureBuilder IsRequiringEndpointAuthorizationByDefault()
    {
        // Once set, this flag is never reset by this code.
        RequireEndpointAuthorizationByDefault = true;
        return this;
    }

    public InfrastructureBuilder UseJwtAuthentication<TApplicationUser, TImplementation>(Action<JwtBearerOptions> configureOptions)
        where TApplicationUser : class, IApplicationUser
        where TImplementation : class, TApplicationUser
    {
        // ORs in the bit, so calling this together with UseApiKeyAuthentication keeps both
        // strategies.
        _webAuthenticationStrategies |= WebAuthenticationStrategy.JwtAuthentication;
        // Only the two types and the callback are stored; the scheme name and user kind are
        // derived later from TImplementation.
        _jwtAuthenticationDescriptors.Add(new JwtApplicationUserDescriptor(typeof(TApplicationUser), typeof(TImplementation))
        {
            ConfigureBearerOptions = configureOptions
        });
        return this;
    }
    
    /// <summary>
    ///  Add JwtAuthentication
    /// </summary>
    public InfrastructureBuilder UseJwtAuthentication<TApplicationUser, TImplementation>()
        where TApplicationUser : class, IApplicationUser
        where TImplementation : class, TApplicationUser
        => UseJwtAuthentication<TApplicationUser, TImplementation>(_ => {});

    /// <summary>
    ///  Add GeaAuthentication
    /// </summary>
    public InfrastructureBuilder UseGeaAuthentication()
        => UseJwtAuthentication<IGeaIdentifiedUser, GeaIdentifiedUser>();
    
    /// <summary>
    ///  Add GeaAuthentication
    /// </summary>
    public InfrastructureBuilder UseGeaAuthentication<TImplementation>()
        where TImplementation : GeaIdentifiedUser
        => UseJwtAuthentication<IGeaIdentifiedUser, TImplementation>();

    /// <summary>
    ///  Add GeaAuthentication
    /// </summary>
    public InfrastructureBuilder UseGeaAuthentication<TApplicationUser, TImplementation>()
        where TApplicationUser : class, IGeaIdentifiedUser
        where TImplementation : class, TApplicationUser
        => UseJwtAuthentication<TApplicationUser, TImplementation>();

    /// <summary>
    /// Add Api Key Authentication 
    /// </summary>
    /// <param name="schemaName">The name of the Header used to perform authentication.</param>
    public InfrastructureBuilder UseApiKeyAuthentication(string schemaName, Action<ApiKeyAuthorizationHandlerOptions> configure)
    {
        _webAuthenticationStrategies |= WebAuthenticationStrategy.ApiKeyAuthentication;
        // The callback is stored and not run here; it runs when the scheme's options are built.
        _apiKeysAuthenticationOptions.Add(schemaName, configure);
        return this;
    }

    private void AddJwtAuthenticationStrategies(IServiceCollection services, AuthenticationBuilder authenticationBuilder)
    {
        // Both checks must pass; the flag alone is never set without a descriptor through the
        // shown code.
        if (!_webAuthenticationStrategies.HasFlag(WebAuthenticationStrategy.JwtAuthentication)) return;
        if (!_jwtAuthenticationDescriptors.Any()) return;
        
        // Move on with configure the authentication.
        services.Configure<AuthenticationOptions>((options) =>
        {
            // Select the first Scheme as default
            JwtApplicationUserDescriptor descriptor = _jwtAuthenticationDescriptors.First();
            // The options callback runs when AuthenticationOptions is first resolved, so
            // registering a Gea user and then a JWT user makes GeaIdentity.Scheme, not Bearer, the
            // default for authenticate and challenge.
            options.DefaultScheme                   = descriptor.SchemaName;
            options.DefaultAuthenticateScheme       = descriptor.SchemaName;
            options.DefaultChallengeScheme          = descriptor.SchemaName;
        });
        
        // IApplicationUser is added with AddScoped rather than TryAdd, so each descriptor adds one
        // more mapping; this is how ApplicationUserMiddleware gets every configured user object.
        foreach (JwtApplicationUserDescriptor descriptor in _jwtAuthenticationDescriptors)
        {
            // By default, the interface of the application users will be injected as scoped.
            services.TryAddScoped(descriptor.InterfaceType, descriptor.ClassType);
            
            // Map a call to the IApplicationUser in order to return acceptable object
            services.AddScoped(typeof(IApplicationUser), x => x.GetRequiredService(descriptor.InterfaceType));
            
            // The kind depends on which interface the implementation class implements.
            switch (descriptor.UserType)
            {
                case JwtApplicationUserType.ManualImplementation:
                    // A class implementing neither known user interface stops BuildInfrastructure
                    // here.
                    throw new NotImplementedException("Manual Implementation of JwtAuthentication has not be implemented yet");
                
                case JwtApplicationUserType.GeaIdentifiedUser:
                    // The Gea scheme is set up entirely by this extension; the descriptor's
                    // ConfigureBearerOptions callback is not passed on this path.
                    authenticationBuilder.AddGeaIdentityJwtBearer();
                    break;
                
                case JwtApplicationUserType.JwtIdentifiedUser:
                    services.RegisterConfigurationFor<JwtConfiguration>();
                    
                    // Registered under the Bearer scheme name; the lambda runs when the scheme's
                    // options are first built, not during registration.
                    authenticationBuilder.AddJwtBearer(descriptor.SchemaName, options =>
                    {
                        // Read lazily, so the Jwt section must be loadable by the time the first
                        // bearer request is handled.
                        JwtConfiguration jwtConfiguration = ComposedConfiguration.GetConfigurationFor<JwtConfiguration>();

                        options.RequireHttpsMetadata = false;
                        // Keeps the raw token in the authentication properties after validation.
                        options.SaveToken            = true;
                        // Signature, issuer and audience are always checked, while lifetime
                        // checking and skew come from configuration. For example, the default
                        // 5-second ClockSkew accepts a token up to 5 seconds past its expiry.
                        options.TokenValidationParameters = new TokenValidationParameters
                        {
                            ValidateIssuerSigningKey = true,
                            IssuerSigningKey         = new SymmetricSecurityKey(jwtConfiguration.SigningKey),
                            
                            ValidateLifetime = jwtConfiguration.ValidateLifetime,
                            ClockSkew        = jwtConfiguration.ClockSkew,
                            
                            ValidateAudience = true,
                            ValidAudience    = jwtConfiguration.Audience,
                            
                            ValidateIssuer = true,
                            ValidIssuer    = jwtConfiguration.Issuer
                        };
                        
                        // Custom Configuration
                        descriptor.ConfigureBearerOptions?.Invoke(options);
                        
                        // Configure the api to accept a token as a query string parameters
                        options.AddQueryStringAuthentication();
                    });
                    break;
                
                default:
                    // Reached only if UserType yields a value outside the three handled kinds.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    private InfrastructureBuilder AddAuthenticationStrategies(IServiceCollection services)
    {
        // With no strategy chosen, no authentication services and no ApplicationUserMiddleware are
        // registered.
        if (_webAuthenticationStrategies == WebAuthenticationStrategy.None) return this;
        
        AuthenticationBuilder authenticationBuilder = services.AddAuthentication();
        // IMiddleware implementations are created through dependency injection, so the middleware
        // must be registered before it can be used in the pipeline.
        services.AddScoped<ApplicationUserMiddleware>();
        
        // JWT runs first and is the only part that sets default schemes; with API keys alone, no
        // default scheme is set here.
        AddJwtAuthenticationStrategies(services, authenticationBuilder);
        
        foreach (KeyValuePair<string, Action<ApiKeyAuthorizationHandlerOptions>> apiKeyAuthentication in _apiKeysAuthenticationOptions)
        {
            authenticationBuilder.AddScheme<ApiKeyAuthorizationHandlerOptions, ApiKeyAuthorizationHandler>(
                apiKeyAuthentication.Key,
                options =>
                {
                    // The name is copied before the caller's callback runs, so the callback sees
                    // it and could still overwrite it.
                    options.SchemaName = apiKeyAuthentication.Key;
                    apiKeyAuthentication.Value(options);
                }
            );
        }
        
        return this;
    }    
    
    #endregion

    #region Cors Policy

    private InfrastructureBuilder AddCorsPolicy(IServiceCollection services)
    {
        // Registration is delegated entirely to the AddCorsPolicy extension.
        services.AddCorsPolicy();
        return this;
    }
    
    #endregion
}
