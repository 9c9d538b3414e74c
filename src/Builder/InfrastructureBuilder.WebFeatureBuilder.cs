/*
 * Turns the builder's stored state into service registrations. The constructor fixes which
 * features are enabled. BuildInfrastructure registers each enabled feature in a fixed order, then
 * always calls AddAuthenticationStrategies, which acts only if a strategy was chosen. Builder
 * settings should be made before BuildInfrastructure, since most of them are read during it.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Aldavo.Labs.AspNetCore.ApiDocs;
using Aldavo.Labs.AspNetCore.Cors;
using Aldavo.Labs.AspNetCore.EndpointRouting;
using Aldavo.Labs.AspNetCore.Middlewares.ExceptionsMiddleware;
using Aldavo.Labs.AspNetCore.Middlewares.SecurityHeaders;
using Aldavo.Labs.Infrastructure.Web.Enums;
using Aldavo.Labs.Services.Serializer.JsonSerializer;

namespace Aldavo.Labs.Infrastructure.Web.Builder;

public partial class InfrastructureBuilder
{
    /// <summary>
    /// Fixed at construction and tested by HasFeature; no method changes it afterwards.
    /// </summary>
    private readonly WebFeature _webFeatures;

    /// <summary>
    ///  Create an instance of the InfrastructureBuilder
    /// </summary>
    /// <param name="features">The features that we want to enable within the application. The features are:
    /// <list type="bullet|number|table">
    ///  <item><c>JsonSerializer</c> - Serialization and DeSerialization in the MVC Framework</item>
    ///  <item><c>EndpointRouting</c> - The Integration of the EndpointRouting inside the MVC Framework</item>
    ///  <item><c>CorsPolicy</c> - Default Cros Policy</item>
    ///  <item><c>SecurityHeaders</c> - Security HTTP Headers</item>
    ///  <item><c>CatchExceptionMiddleware</c> - Global Catch and Logging of Unhandled Exception</item>
    /// </list>
    /// </param>
    public InfrastructureBuilder(WebFeature features = WebFeature.All)
    {
        // The default enables every feature in WebFeature.All.
        _webFeatures = features;
    }
    
    /// <summary>
    ///  Called by Startup to register the dependencies
    /// </summary>
    /// <param name="services">The ServiceCollections</param>
    public void BuildInfrastructure(IServiceCollection services)
    {
        // Since it is possible to disable pieces of the application we must have a strong way of managing that
        void RegisterWhenEnabled(WebFeature feature, Action action)
        {
            // Keeps each registration step behind its flag, so a disabled feature's Add method is
            // never called.
            if (HasFeature(feature)) action();
        }
        
        // Register using the defined features
        RegisterWhenEnabled(WebFeature.JsonSerializer,            () => AddJsonSerializer(services));
        // Runs after the serializer step, and it adds Newtonsoft JSON to MVC only when
        // JsonSerializer is also enabled.
        RegisterWhenEnabled(WebFeature.EndpointRouting,           () => AddEndpointRouting(services));
        RegisterWhenEnabled(WebFeature.CorsPolicy,                () => AddCorsPolicy(services));
        RegisterWhenEnabled(WebFeature.SecurityHeaders,           () => AddSecurityHeaders(services));
        RegisterWhenEnabled(WebFeature.CatchExceptionMiddleware,  () => AddExceptionMiddleware(services));
        // Route options share the EndpointRouting flag, so disabling that feature also skips
        // ConfigureRouting's callback.
        RegisterWhenEnabled(WebFeature.EndpointRouting,           () => AddRouting(services));
        RegisterWhenEnabled(WebFeature.ApiDocs,                   () => AddApiDocs(services));
        
        // Not tied to a WebFeature flag; it is skipped only when no Use…Authentication method was
        // called.
        AddAuthenticationStrategies(services);
    }
}
