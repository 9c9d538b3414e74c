/*
 * JWT sign-in from the Jwt section, the builder's rules for JWT users and default schemes, and
 * authorization required by default. The tests of one class run one at a time, so the Jwt__Key
 * variable set by one of them is seen by no other host.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Aldavo.Labs.Infrastructure.Web.Authentication.ApplicationUser;
using Aldavo.Labs.Infrastructure.Web.Authentication.Interfaces;

namespace Aldavo.Labs.Infrastructure.Web.Tests;

/// <summary>
/// Starts TestServer hosts with JWT bearer authentication for IJwtIdentifiedUser and calls JwtProbe
/// and ListProfiles with tokens from TestHost.Token. One test builds only a service collection to
/// inspect the registered schemes. Token's defaults match the Jwt section the hosts read, so a test
/// makes a bad token by changing just one argument: the key, or the expiry.
/// </summary>
public class JwtAuthenticationTests
{
    /// <summary>
    /// Host with default bearer options, shared by most tests here.
    /// </summary>
    private static Task<WebApplication> StartJwtHostAsync()
        => TestHost.StartAsync(infrastructure => infrastructure.UseJwtAuthentication<IJwtIdentifiedUser, JwtIdentifiedUser>());

    private static async Task<HttpResponseMessage> GetAsync(WebApplication app, string url, string? token = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, url);
        // A null token sends no Authorization header at all.
        if (token != null) request.Headers.Authorization = new("Bearer", token);
        return await app.GetTestClient().SendAsync(request);
    }

    [Fact]
    public async Task SignedTokenInTheHeaderOrQueryGetsTheUserAndOthersAreRefused()
    {
        await using var app = await StartJwtHostAsync();
        string token = TestHost.Token();

        var fromHeader = await GetAsync(app, "/v1/probe/jwt", token);
        var fromQuery  = await GetAsync(app, "/v1/probe/jwt?access_token=" + token);

        // "true" is IsAuthenticated on the injected IJwtIdentifiedUser, for the header token and
        // the access_token query alike.
        Assert.Equal("true", await fromHeader.Content.ReadAsStringAsync());
        Assert.Equal("true", await fromQuery.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.Unauthorized, (await GetAsync(app, "/v1/probe/jwt")).StatusCode);
        // Uppercasing the key changes the signing bytes, so the signature check fails.
        Assert.Equal(HttpStatusCode.Unauthorized, (await GetAsync(app, "/v1/probe/jwt", TestHost.Token(key: TestHost.JwtKey.ToUpperInvariant()))).StatusCode);
        // Token places NotBefore two hours before expiry, so only the expiry a minute ago is
        // wrong.
        Assert.Equal(HttpStatusCode.Unauthorized, (await GetAsync(app, "/v1/probe/jwt", TestHost.Token(expires: DateTime.UtcNow.AddMinutes(-1)))).StatusCode);
    }

    [Fact]
    public async Task BearerOptionsOverloadAppliesItsCallback()
    {
        await using var app = await TestHost.StartAsync(infrastructure => infrastructure
            .UseJwtAuthentication<IJwtIdentifiedUser, JwtIdentifiedUser>(options => options.TokenValidationParameters.ValidateLifetime = false));

        var response = await GetAsync(app, "/v1/probe/jwt", TestHost.Token(expires: DateTime.UtcNow.AddMinutes(-1)));

        // The callback's ValidateLifetime = false takes effect, so the same expired token now gets
        // in.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    [Fact]
    public async Task JwtSectionWithAKeyUnder64CharactersIsRefused()
    {
        // 63 characters is one short of 64. Jwt__Key maps to the Jwt:Key setting and must be set
        // before the host starts reading configuration.
        Environment.SetEnvironmentVariable("Jwt__Key", new string('k', 63));
        try
        {
            await using var app = await StartJwtHostAsync();
            var response = await GetAsync(app, "/v1/probe/jwt", TestHost.Token(key: new string('k', 63)));
            // The short key is refused with a 500 on an authenticated request, not when the host
            // starts.
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        }
        finally
        {
            // Cleared in finally so a failure here does not leave the short key for later hosts.
            Environment.SetEnvironmentVariable("Jwt__Key", null);
        }
    }

    [Fact]
    public async Task FirstJwtUserNamesTheDefaultSchemeAndAnUnknownKindIsRefused()
    {
        // Both JWT and GEA are registered, and the default authenticate scheme is "Bearer", named
        // by the first JWT user.
        var services = new ServiceCollection().AddLogging().AddLabsInfrastructure(infrastructure => infrastructure
            .UseJwtAuthentication<IJwtIdentifiedUser, JwtIdentifiedUser>()
            .UseGeaAuthentication());
        var schemes = services.BuildServiceProvider().GetRequiredService<IAuthenticationSchemeProvider>();

        Assert.Equal("Bearer", (await schemes.GetDefaultAuthenticateSchemeAsync())?.Name);
        // A user type of no known kind throws already while services are added, before any
        // provider is built.
        Assert.Throws<NotImplementedException>(() => new ServiceCollection().AddLabsInfrastructure(infrastructure => infrastructure
            .UseJwtAuthentication<IApplicationUser, ManualUser>()));
    }

    [Fact]
    public async Task EveryEndpointRequiresAuthorizationUnlessItOptsOut()
    {
        await using var open     = await StartJwtHostAsync();
        await using var required = await TestHost.StartAsync(infrastructure => infrastructure
            .UseJwtAuthentication<IJwtIdentifiedUser, JwtIdentifiedUser>()
            .IsRequiringEndpointAuthorizationByDefault());

        // Without the flag, ListProfiles needs no token.
        Assert.Equal(HttpStatusCode.OK, (await GetAsync(open, "/v1/user-profiles/list")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await GetAsync(required, "/v1/user-profiles/list")).StatusCode);
        // With the flag, a valid token is required, and this one gets in.
        Assert.Equal(HttpStatusCode.OK, (await GetAsync(required, "/v1/user-profiles/list", TestHost.Token())).StatusCode);
        // JsonProbe's AllowAnonymous still opts it out.
        Assert.Equal(HttpStatusCode.OK, (await GetAsync(required, "/v1/probe/json")).StatusCode);
    }

    /// <summary>
    /// An application user of neither known kind.
    /// </summary>
    private class ManualUser : IApplicationUser
    {
        /// <summary>
        /// ManualUser is never authenticated. It exists only to be a user of an unknown kind.
        /// </summary>
        public bool IsAuthenticated => false;

        public Task InitializeAsync(HttpContext context, CancellationToken cancellationToken = default) => Task.CompletedTask;
    }
}
