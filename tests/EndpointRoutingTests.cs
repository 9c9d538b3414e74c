/*
 * Serves an endpoint class through the library on a TestServer host, and describes one.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Aldavo.Labs.Infrastructure.Web.Models;
using Aldavo.Labs.Infrastructure.Web.Tests.Endpoints.Probe;
using Aldavo.Labs.Infrastructure.Web.Tests.Endpoints.UserProfiles;

namespace Aldavo.Labs.Infrastructure.Web.Tests;

/// <summary>
/// One test builds a full host with AddLabsInfrastructure and UseLabsInfrastructure, then requests
/// the address that InfrastructureEndpoint computes for ListProfiles. The other test reads the
/// routes and docs data InfrastructureEndpoint derives from DescribedProbe, with no host started.
/// </summary>
public class EndpointRoutingTests
{
    /// <summary>
    /// Same value as TestHost.EndpointsNamespace, repeated because this file builds its own host.
    /// </summary>
    private const string EndpointsNamespace = "Aldavo.Labs.Infrastructure.Web.Tests.Endpoints";

    [Fact]
    public async Task EndpointIsServedAtTheDocumentedAddress()
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        // The assembly holding the endpoint classes is added as an MVC application part.
        builder.Services.AddLabsInfrastructure(infrastructure => infrastructure
            .SetEndpointNamespace(EndpointsNamespace)
            .ConfigureMvcBuilder(mvc => mvc.AddApplicationPart(typeof(ListProfiles).Assembly)));
        await using var app = builder.Build();
        app.UseLabsInfrastructure();
        await app.StartAsync();

        // The namespace below the root, UserProfiles, becomes the segment "user-profiles". The
        // version defaults to v1, and the handler's template "list" ends the path.
        string url = new InfrastructureEndpoint(EndpointsNamespace, typeof(ListProfiles)).Urls.Single().Url;
        var response = await app.GetTestClient().GetAsync(url);

        Assert.Equal("/v1/user-profiles/list", url);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("[\"ada\",\"grace\"]", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public void EndpointIsDescribedFromItsClassAndHandler()
    {
        var endpoint = new InfrastructureEndpoint(EndpointsNamespace, typeof(DescribedProbe));

        // Each HTTP attribute on the handler gives one URL, and ApiVersion("2") moves both URLs
        // under /v2.
        Assert.Equal(["GET /v2/probe/described", "POST /v2/probe/described/{id}"],
                     endpoint.Urls.Select(u => string.Join(",", u.AllowedMethods) + " " + u.Url));
        // The summary comes from the handler's XML doc comment, and the friendly name is the class
        // path relative to the endpoints namespace.
        Assert.Equal(("v2", "Describes itself.", "Probes", "Described", "Probe.DescribedProbe"),
                     (endpoint.Version, endpoint.Summary, endpoint.Section, endpoint.Tag, endpoint.FriendlyName));
        // Person has no handler and is not an endpoint class, so it is refused.
        Assert.Throws<InvalidOperationException>(() => new InfrastructureEndpoint(EndpointsNamespace, typeof(Person)));
    }
}
