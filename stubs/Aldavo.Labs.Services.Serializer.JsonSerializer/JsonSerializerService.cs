/*
 * Stand-in for the maker's package Aldavo.Labs.Services.Serializer.JsonSerializer, which no registry
 * serves: a Newtonsoft-based serializer service that uses the configured options.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Aldavo.Labs.Services.Serializer.JsonSerializer.Options;

namespace Aldavo.Labs.Services.Serializer.JsonSerializer;

public class JsonSerializerService
{
    private readonly JsonSerializerSettings _settings = new();

    public JsonSerializerService(JsonSerializerServiceOptions options)
    {
        options.Configure(_settings);
    }

    public string Serialize<T>(T value) => JsonConvert.SerializeObject(value, _settings);

    public T? Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json, _settings);
}

public static class JsonSerializerExtensions
{
    /// <summary>
    /// Registers the serializer service, configured with the options, as a singleton.
    /// </summary>
    public static IServiceCollection AddJsonSerializer(this IServiceCollection services, JsonSerializerServiceOptions options)
        => services.AddSingleton(new JsonSerializerService(options));
}
