/*
 * API-key sign-in: the key from a header, or from the query when the header is missing, checked
 * against a fixed key or a validator; and the options that are refused.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.TestHost;
using Xunit;
using Aldavo.Labs.Infrastructure.Web.Authentication.Handlers.ApiKeyAuthorization;

namespace Aldavo.Labs.Infrastructure.Web.Tests;

/// <summary>
/// Each test starts a TestServer host through TestHost with API-key authentication under the scheme
/// "ApiKey" and calls ApiKeyProbe, which returns the value of the caller's
/// ClaimTypes.Authentication claim. The first test covers the fixed key, the second a validator,
/// and the third calls Validate on options built with no host.
/// </summary>
public class ApiKeyAuthenticationTests
{
    /// <summary>
    /// Every host gets the same header name, query parameter and fixed key. Only the validator
    /// changes, and it is null by default, so the fixed key decides.
    /// </summary>
    private static Task<WebApplication> StartAsync(Func<string, bool>? validator = null)
        => TestHost.StartAsync(infrastructure => infrastructure.UseApiKeyAuthentication("ApiKey", options =>
        {
            options.HeaderName      = "X-Api-Key";
            options.QueryParam      = "apikey";
            options.ApiKey          = "fixed-key";
            options.ApiKeyValidator = validator;
        }));

    private static async Task<HttpResponseMessage> GetAsync(WebApplication app, string? header, string query = "")
    {
        var request = new HttpRequestMessage(HttpMethod.Get, "/v1/probe/api-key" + query);
        // A null header leaves the header out of the request entirely. The query text is appended
        // as given, so it must start with "?".
        if (header != null) request.Headers.Add("X-Api-Key", header);
        return await app.GetTestClient().SendAsync(request);
    }

    [Fact]
    public async Task KeyFromTheHeaderOrElseTheQueryGetsInAndAWrongOrMissingOneIsRefused()
    {
        await using var app = await StartAsync();

        // The body is "ApiKey", the scheme name, which the probe reads from the Authentication
        // claim.
        Assert.Equal("ApiKey", await (await GetAsync(app, "fixed-key")).Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, (await GetAsync(app, null, "?apikey=fixed-key")).StatusCode);
        // A wrong header fails even with the right key in the query, because the query is read
        // only when the header is missing.
        Assert.Equal(HttpStatusCode.Unauthorized, (await GetAsync(app, "wrong-key", "?apikey=fixed-key")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await GetAsync(app, null)).StatusCode);
    }

    [Fact]
    public async Task ValidatorDecidesWithNoFallBackToTheFixedKey()
    {
        await using var app = await StartAsync(key => key == "validated-key");

        Assert.Equal(HttpStatusCode.OK, (await GetAsync(app, "validated-key")).StatusCode);
        // Once a validator is set, the fixed key on the same options no longer gets in.
        Assert.Equal(HttpStatusCode.Unauthorized, (await GetAsync(app, "fixed-key")).StatusCode);
    }

    [Fact]
    public void OptionsWithoutAHeaderNameOrAKeyAreRefused()
    {
        // No HeaderName: refused even though a key is given.
        Assert.Throws<ArgumentException>(() => new ApiKeyAuthorizationHandlerOptions { SchemaName = "ApiKey", ApiKey = "k" }.Validate());
        // A header name with neither a key nor a validator is also refused.
        Assert.Throws<ArgumentException>(() => new ApiKeyAuthorizationHandlerOptions { SchemaName = "ApiKey", HeaderName = "X-Api-Key" }.Validate());
        // A validator alone is enough, with no ApiKey set, and passes with no exception.
        new ApiKeyAuthorizationHandlerOptions { SchemaName = "ApiKey", HeaderName = "X-Api-Key", ApiKeyValidator = _ => true }.Validate();
    }
}
