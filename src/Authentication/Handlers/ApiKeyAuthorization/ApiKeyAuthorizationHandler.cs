/*
 * Authenticates a request from an API key. The key is read from a header, or from a query
 * parameter when the header is absent. It is checked either by a custom validator or by comparing
 * it with a configured key. A match yields a principal carrying the scheme name, and any other
 * outcome yields a failure result.
 */
using System;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Aldavo.Labs.AspNetCore.EndpointRouting;

namespace Aldavo.Labs.Infrastructure.Web.Authentication.Handlers.ApiKeyAuthorization;

/// <summary>
/// One instance is registered per scheme name through UseApiKeyAuthentication, each with its own
/// named options.
/// </summary>
public class ApiKeyAuthorizationHandler : AuthenticationHandler<ApiKeyAuthorizationHandlerOptions>
{
    public ApiKeyAuthorizationHandler(IOptionsMonitor<ApiKeyAuthorizationHandlerOptions> options, ILoggerFactory logger, UrlEncoder encoder, ISystemClock clock) 
        : base(options, logger, encoder, clock) { }
    
    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        // Stays null when neither source supplies a value.
        string? apiKey = null;
        
        // Find the Apikey, it will look in th Http Headers firstly, and after
        // within the Querystring if is has been configured.
        if (!Request.Headers.TryGetValue(Options.HeaderName, out var outVal) || outVal.Count == 0)
        {
            // The query string is read only when the header is missing or empty; a header value
            // always wins over the query parameter.
            if (!string.IsNullOrEmpty(Options.QueryParam) && Request.Query.TryGetValue(Options.QueryParam, out outVal) && outVal.Count > 0)
            {
                // Several values under the same name are joined with commas, so keys a and b
                // become "a,b".
                apiKey = outVal.ToString();
            }
        }
        else apiKey = outVal.ToString();
        
        // Covers both a missing key and an empty one.
        if (string.IsNullOrEmpty(apiKey))
        {
            // The message names the header even when a query parameter was also configured.
            return AuthenticateResult.Fail($"Header {Options.HeaderName} is missing from request");
        }
        
        // Validate the ApiKey
        if ( (Options.ApiKeyValidator?.Invoke(apiKey)) ?? ApiKeyMatches(apiKey, Options.ApiKey))
        {
            // Reached when the custom validator returns true, or when no validator is set and the
            // key matches Options.ApiKey. A validator that returns false gets no fallback to the
            // fixed key.
            var claims = new[] { new Claim(ClaimTypes.Authentication, Options.SchemaName) };
            var identity       = new ClaimsIdentity(claims, nameof(ApiKeyAuthorizationHandler));
            // The ticket's scheme is the configured name, which the builder sets from the
            // registration key.
            var ticket         = new AuthenticationTicket(new ClaimsPrincipal(identity), Options.SchemaName);
            return AuthenticateResult.Success(ticket);
        }

        // Returned for a key that fails validation, as opposed to a missing one.
        return AuthenticateResult.Fail("Invalid ApiKey");
    }

    private static bool ApiKeyMatches(string provided, string? expected)
    {
        // With no configured key, nothing matches.
        if (string.IsNullOrEmpty(expected)) return false;
        // Hashing gives both sides 32 bytes, so FixedTimeEquals compares equal-length arrays in
        // time that doesn't depend on where the keys first differ or on their lengths.
        byte[] providedHash = SHA256.HashData(Encoding.UTF8.GetBytes(provided));
        byte[] expectedHash = SHA256.HashData(Encoding.UTF8.GetBytes(expected));
        return CryptographicOperations.FixedTimeEquals(providedHash, expectedHash);
    }
}
