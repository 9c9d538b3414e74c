/*
 * Serves an endpoint class through the library on a TestServer host.
 */
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Aldavo.Labs.Infrastructure.Web.Models;
using Aldavo.Labs.Infrastructure.Web.Tests.Endpoints.UserProfiles;

namespace Aldavo.Labs.Infrastructure.Web.Tests;

public class EndpointRoutingTests
{
    private const string EndpointsNamespace = "Aldavo.Labs.Infrastructure.Web.Tests.Endpoints";

    [Fact]
    public async Task EndpointIsServedAtTheDocumentedAddress()
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        builder.Services.AddLabsInfrastructure(infrastructure => infrastructure
            .SetEndpointNamespace(EndpointsNamespace)
            .ConfigureMvcBuilder(mvc => mvc.AddApplicationPart(typeof(ListProfiles).Assembly)));
        await using var app = builder.Build();
        app.UseLabsInfrastructure();
        await app.StartAsync();

        string url = new InfrastructureEndpoint(EndpointsNamespace, typeof(ListProfiles)).Urls.Single().Url;
        var response = await app.GetTestClient().GetAsync(url);

        Assert.Equal("/v1/user-profiles/list", url);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("[\"ada\",\"grace\"]", await response.Content.ReadAsStringAsync());
    }
}
