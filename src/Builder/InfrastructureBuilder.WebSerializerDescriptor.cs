/*
 * Holds the JSON serializer options used by both the serializer service and MVC's Newtonsoft
 * settings. A directly supplied options object and a configuration callback are stored apart and
 * combined each time GetJsonSerializerServiceOptions runs.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Aldavo.Labs.Services.Serializer.JsonSerializer;
using Aldavo.Labs.Services.Serializer.JsonSerializer.Options;

namespace Aldavo.Labs.Infrastructure.Web.Builder;

//
// This file contains information related to the Serializer service. The current application is
// built on top of the JsonSerializer service, hence key configuration are available inside.
//
public partial class InfrastructureBuilder
{
    /// <summary>
    /// While null, every call to GetJsonSerializerServiceOptions builds a new default instance.
    /// </summary>
    private JsonSerializerServiceOptions? _jsonSerializerServiceOptions;
    
    /// <summary>
    /// Only the last callback is kept.
    /// </summary>
    private Action<JsonSerializerServiceOptions>? _configureJsonSerializerServiceOptions;
    
    /// <summary>
    /// Configure the JsonSerializerService
    /// </summary>
    /// <param name="options">Define the options that needs to be used to customize the serialization and deserialization.</param>
    public InfrastructureBuilder ConfigureJsonSerializer(JsonSerializerServiceOptions options)
    {
        _jsonSerializerServiceOptions = options;
        return this;
    }

    /// <summary>
    /// Configure the JsonSerializerService
    /// </summary>
    /// <param name="configure">Define the options that needs to be used to customize the serialization and deserialization.</param>
    public InfrastructureBuilder ConfigureJsonSerializer(Action<JsonSerializerServiceOptions> configure)
    {
        _configureJsonSerializerServiceOptions = configure;
        return this;
    }
    
    /// <summary>
    /// Create and return the JsonSerializerServiceOptions.
    /// </summary>
    protected JsonSerializerServiceOptions GetJsonSerializerServiceOptions()
    {
        // The result is rebuilt on each call: AddJsonSerializer and the MVC JSON setup each call
        // it. A supplied object is therefore passed through the callback more than once, so the
        // callback has to tolerate repeated runs on the same instance.
        JsonSerializerServiceOptions settingsBase = _jsonSerializerServiceOptions ?? new JsonSerializerServiceOptions();
        _configureJsonSerializerServiceOptions?.Invoke(settingsBase);
        return settingsBase;
    }

    /// <summary>
    /// Add a reverence to the JsonSerializer in the ServiceCollection
    /// </summary>
    private InfrastructureBuilder AddJsonSerializer(IServiceCollection services)
    {
        // Only called when the JsonSerializer feature is enabled.
        services.AddJsonSerializer(GetJsonSerializerServiceOptions());
        return this;
    }
}
