/*
 * Stand-in for the maker's package Aldavo.Labs.Services.Serializer.JsonSerializer, which no registry
 * serves: the JSON settings shared by the serializer service and MVC's Newtonsoft formatters.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Aldavo.Labs.Services.Serializer.JsonSerializer.Options;

public class JsonSerializerServiceOptions
{
    /// <summary>
    /// How property names are written. By default camelCase.
    /// </summary>
    public NamingStrategy NamingStrategy { get; set; } = new CamelCaseNamingStrategy();

    /// <summary>
    /// Whether null values are written. By default they are.
    /// </summary>
    public NullValueHandling NullValueHandling { get; set; } = NullValueHandling.Include;

    /// <summary>
    /// Applies these options to Newtonsoft settings.
    /// </summary>
    public void Configure(JsonSerializerSettings settings)
    {
        settings.ContractResolver  = new DefaultContractResolver { NamingStrategy = NamingStrategy };
        settings.NullValueHandling = NullValueHandling;
    }
}
