/*
 * Configures controller routing, MVC, request cultures and the list of application endpoints. The
 * setters only store values. AddEndpointRouting and AddRouting read them during
 * BuildInfrastructure. When JSON serialization is enabled, MVC's Newtonsoft settings reuse the
 * same serializer options. AllEndpoints scans the entry assembly for concrete EndpointBase types
 * and labels them with the configured endpoint namespace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Aldavo.Labs.AspNetCore;
using Aldavo.Labs.AspNetCore.EndpointRouting;
using Aldavo.Labs.AspNetCore.EndpointRouting.Configuration;
using Aldavo.Labs.Infrastructure.Web.Enums;
using Aldavo.Labs.Infrastructure.Web.Models;
using Aldavo.Labs.Services.Serializer.JsonSerializer.Options;

namespace Aldavo.Labs.Infrastructure.Web.Builder;

//
// This file handle the specific information related to the Controller's framework. We have divided all
// the descriptor related to single features.
//
public partial class InfrastructureBuilder
{

    #region EndpointRouting

    /// <summary>
    /// Used until ConfigureRequestLocalization replaces it.
    /// </summary>
    private static readonly string[] DefaultCultures = { "en-US" };

    /// <summary>
    /// A set, so a culture listed twice is stored once.
    /// </summary>
    private HashSet<string> _supportedCultures = DefaultCultures.ToHashSet();

    /// <summary>
    /// Exposes the live set, so it reflects the last ConfigureRequestLocalization call.
    /// </summary>
    public IEnumerable<string> SupportedLocalizationCultures => _supportedCultures;

    /// <summary>
    /// Stays at the enum's zero value unless SetEndpointRoutingMode is called.
    /// </summary>
    private EndpointRoutingMode _endpointRoutingMode;
    /// <summary>
    /// Null means no global route prefix is passed.
    /// </summary>
    private string? _endpointRoutingPrefix;
    
    public InfrastructureBuilder ConfigureRequestLocalization(params string[] cultures)
    {
        // Replaces the whole set rather than adding to it; calling it with no arguments leaves an
        // empty set and drops en-US.
        _supportedCultures = cultures.ToHashSet();
        return this;
    }
    
    /// <summary>
    /// Return all the endpoints defined in the application.
    /// </summary>
    public IEnumerable<InfrastructureEndpoint> AllEndpoints => _describedEndpoints ??= DescribeEndpoints();

    /// <summary>
    /// Each of these callbacks keeps only the last value given to its setter.
    /// </summary>
    private Action<MvcOptions>?               _configureMvcOptions  = null;
    private Action<IMvcBuilder>?              _configureMvcBuilder  = null;
    private Action<RouteOptions>?             _configureRouteOptions = null;
    /// <summary>
    /// Caches the LINQ query, not its results, so every enumeration of AllEndpoints rescans the
    /// assembly and builds new InfrastructureEndpoint objects.
    /// </summary>
    private IEnumerable<InfrastructureEndpoint>? _describedEndpoints    = null;

    public InfrastructureBuilder ConfigureMvcOptions(Action<MvcOptions> configure)
    {
        _configureMvcOptions = configure;
        return this;
    }

    public InfrastructureBuilder ConfigureMvcBuilder(Action<IMvcBuilder> configure)
    {
        _configureMvcBuilder = configure;
        return this;
    }
    
    /// <summary>
    /// Configure the Routing for the framework
    /// </summary>
    public InfrastructureBuilder ConfigureRouting(Action<RouteOptions> configure)
    {
        _configureRouteOptions = configure;
        return this;
    }
    
    public InfrastructureBuilder SetEndpointRoutingMode(EndpointRoutingMode mode)
    {
        _endpointRoutingMode = mode;
        return this;
    }
    
    /// <summary>
    /// For example, a process whose AppDomain friendly name is Shop.Api gets Shop.Api.Endpoints.
    /// </summary>
    private string _endpointNamespace = AppDomain.CurrentDomain.FriendlyName + ".Endpoints";
    
    public InfrastructureBuilder SetEndpointNamespace(string endpointNamespace)
    {
        _endpointNamespace = endpointNamespace;
        return this;
    }
    
    public InfrastructureBuilder SetEndpointRoutingPrefix(string prefix)
    {
        _endpointRoutingPrefix = prefix;
        return this;
    }

    private InfrastructureBuilder AddEndpointRouting(IServiceCollection services)
    {
        // All stored routing values are read at this point, so setters called after
        // BuildInfrastructure have no effect here.
        IMvcBuilder mvcBuilder = services.AddEndpointRoutingControllers(
            mode: _endpointRoutingMode,
            endpointsNamespace: _endpointNamespace,
            globalPrefix: _endpointRoutingPrefix,
            mvcOptions: _configureMvcOptions
            ); 
        
        // Use the same Json Serializer
        if (HasFeature(WebFeature.JsonSerializer))
        {
            // Applies the same serializer options as the JSON service, so MVC bodies and the
            // serializer service format data alike.
            mvcBuilder.AddNewtonsoftJson(options =>
            {
                GetJsonSerializerServiceOptions().Configure(options.SerializerSettings);
            });
        }

        // View change need to refreshing the website
        if (_endpointRoutingMode is EndpointRoutingMode.ControllerMvc && AspNetCoreApp.IsDevelopment())
        {
            // Runtime view compilation applies only in the controller-with-views mode and only in
            // development.
            mvcBuilder.AddRazorRuntimeCompilation();
        }

        // Runs last, so the caller's changes apply on top of everything set above.
        _configureMvcBuilder?.Invoke(mvcBuilder);
        
        return this;
    }
    #endregion

    private InfrastructureBuilder AddRouting(IServiceCollection services)
    {
        // The callback is wrapped, so AddRouting is still registered when ConfigureRouting was
        // never called.
        services.AddRouting(options =>
        {
            _configureRouteOptions?.Invoke(options);
        });
        return this;
    }

    #region Endpoints describer
    // 
    // We need all the information related to the Application endpoint, in order to use them in other servies.
    //
    private IEnumerable<InfrastructureEndpoint> DescribeEndpoints()
    {
        // GetEntryAssembly can return null, in which case the pattern fails and the empty array
        // below is returned.
        if (Assembly.GetEntryAssembly()?.GetTypes()
                .Where(t => t is { IsClass: true, IsAbstract: false } && t.IsAssignableTo(typeof(EndpointBase)))
                .Select(e => new InfrastructureEndpoint(_endpointNamespace, e)) is { } endpoints)
        {
            return endpoints;
        } 
        
        // Fallback when no entry assembly is available.
        return Array.Empty<InfrastructureEndpoint>();
    }
    #endregion
}
