/*
 * The web features a host gets from AddLabsInfrastructure: each behind its WebFeature flag, JSON,
 * localization, API docs, CORS, security headers and the 500 answer.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Xunit;
using Aldavo.Labs.Infrastructure.Web.Builder;
using Aldavo.Labs.Infrastructure.Web.Enums;
using Aldavo.Labs.Infrastructure.Web.Tests.Endpoints.Probe;
using Aldavo.Labs.Services.Serializer.JsonSerializer;
using Aldavo.Labs.Services.Serializer.JsonSerializer.Options;

namespace Aldavo.Labs.Infrastructure.Web.Tests;

/// <summary>
/// Starts TestServer hosts through TestHost with chosen WebFeature flags and builder settings. It
/// then reads responses from JsonProbe, ThrowProbe and the Swagger document to see which features
/// took effect. Most tests pass an empty configure callback with WebFeature.All, so they check the
/// defaults.
/// </summary>
public class WebFeatureTests
{
    [Fact]
    public async Task FeatureLeftOutOfTheFlagsLeavesItsMiddlewareOut()
    {
        // These three flags are masked out of All, and every other feature stays on.
        const WebFeature left = WebFeature.SecurityHeaders | WebFeature.ApiDocs | WebFeature.CatchExceptionMiddleware;
        await using var app = await TestHost.StartAsync(_ => { }, WebFeature.All & ~left);
        var client = app.GetTestClient();

        var response = await client.GetAsync("/v1/probe/json");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.False(response.Headers.Contains("X-Frame-Options"));
        // Without ApiDocs, the Swagger document is not served.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/swagger/v1/swagger.json")).StatusCode);
        // Without CatchExceptionMiddleware, TestServer rethrows the probe's exception to the
        // calling client instead of answering.
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.GetAsync("/v1/probe/throw"));
        // The InfrastructureBuilder is resolved from the services and reports which flags it was
        // given.
        Assert.False(app.Services.GetRequiredService<InfrastructureBuilder>().HasFeature(WebFeature.ApiDocs));
    }

    [Fact]
    public async Task JsonSettingsAreSharedByMvcBodiesAndTheSerializerService()
    {
        // Both overloads apply together: the options object sets null values to be ignored, and
        // the callback sets snake_case names.
        await using var app = await TestHost.StartAsync(infrastructure => infrastructure
            .ConfigureJsonSerializer(new JsonSerializerServiceOptions { NullValueHandling = NullValueHandling.Ignore })
            .ConfigureJsonSerializer(options => options.NamingStrategy = new SnakeCaseNamingStrategy()));

        string body = await app.GetTestClient().GetStringAsync("/v1/probe/json");

        // last_name is missing because its null value is ignored.
        Assert.Equal("{\"first_name\":\"Ada\"}", body);
        // The serializer service yields the same text, so MVC and the service share one setting.
        Assert.Equal(body, app.Services.GetRequiredService<JsonSerializerService>().Serialize(new Person { FirstName = "Ada" }));
    }

    [Fact]
    public async Task RequestCultureIsOneOfTheSupportedOnesAndNamedInTheResponse()
    {
        await using var app = await TestHost.StartAsync(infrastructure => infrastructure.ConfigureRequestLocalization("en-US", "it-IT"));

        async Task<string> ContentLanguageFor(string acceptLanguage)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "/v1/probe/json") { Headers = { { "Accept-Language", acceptLanguage } } };
            var response = await app.GetTestClient().SendAsync(request);
            return string.Join(",", response.Content.Headers.ContentLanguage);
        }

        Assert.Equal("it-IT", await ContentLanguageFor("it-IT"));
        // fr-FR is not supported, so the answer is in en-US, the first culture given.
        Assert.Equal("en-US", await ContentLanguageFor("fr-FR"));
    }

    [Fact]
    public async Task ApiDocsAreServedWithTheConfiguredTitle()
    {
        await using var app = await TestHost.StartAsync(infrastructure => infrastructure.ConfigureApiDocs(docs => docs.Title = "Probe API"));

        string document = await app.GetTestClient().GetStringAsync("/swagger/v1/swagger.json");

        // The document is indented, hence the space after the colon.
        Assert.Contains("\"title\": \"Probe API\"", document);
        Assert.Contains("/v1/probe/json", document);
    }

    [Fact]
    public async Task ResponsesCarryTheCorsPolicyAndSecurityHeaders()
    {
        await using var app = await TestHost.StartAsync(_ => { });
        // An Origin from another host makes the request a CORS one.
        var request = new HttpRequestMessage(HttpMethod.Get, "/v1/probe/json") { Headers = { { "Origin", "http://elsewhere.example" } } };

        var response = await app.GetTestClient().SendAsync(request);

        // The default policy allows any origin.
        Assert.Equal("*", Assert.Single(response.Headers.GetValues("Access-Control-Allow-Origin")));
        Assert.Equal("nosniff", Assert.Single(response.Headers.GetValues("X-Content-Type-Options")));
        Assert.Equal("DENY", Assert.Single(response.Headers.GetValues("X-Frame-Options")));
    }

    [Fact]
    public async Task UnhandledExceptionIsAnsweredWith500()
    {
        await using var app = await TestHost.StartAsync(_ => { });

        var response = await app.GetTestClient().GetAsync("/v1/probe/throw");

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        // With the feature on, the 500 answer carries a JSON body with an "error" member.
        Assert.Contains("\"error\"", await response.Content.ReadAsStringAsync());
    }
}
