/*
 * Stand-in for the package Invio.Extensions.Authentication.JwtBearer, which no registry serves here:
 * lets a JwtBearer scheme take its token from the access_token query parameter when the request
 * sends no Authorization header.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication.JwtBearer;

namespace Invio.Extensions.Authentication.JwtBearer;

public static class JwtBearerQueryStringExtensions
{
    /// <summary>
    /// Name of the query parameter that carries the token.
    /// </summary>
    public const string QueryParameterName = "access_token";

    /// <summary>
    /// Reads the token from the query string when no Authorization header is sent. A handler of
    /// OnMessageReceived already set runs first, and a token it found is kept.
    /// </summary>
    public static JwtBearerOptions AddQueryStringAuthentication(this JwtBearerOptions options)
    {
        var previous = options.Events.OnMessageReceived;
        options.Events.OnMessageReceived = async context =>
        {
            await previous(context);
            if (string.IsNullOrEmpty(context.Token)
                && !context.Request.Headers.ContainsKey("Authorization")
                && context.Request.Query.TryGetValue(QueryParameterName, out var token))
            {
                context.Token = token.ToString();
            }
        };
        return options;
    }
}
