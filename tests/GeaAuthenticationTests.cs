/*
 * GEA sign-in: the request's IGeaIdentifiedUser resolves account, device, customers, campaigns and
 * orders from a SQLite in-memory YardContext by the token's identity type.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Aldavo.Labs.Data.YardEntities;
using Aldavo.Labs.Data.YardEntities.Entities;

namespace Aldavo.Labs.Infrastructure.Web.Tests;

/// <summary>
/// Seeds a SQLite in-memory YardContext behind a TestServer host that uses GEA authentication. It
/// then sends bearer tokens from TestHost.GeaToken to the GEA probes and compares the JSON with the
/// ids expected for each identity type. Each test opens its own connection and keeps it open for
/// the host's whole life, because an in-memory SQLite database lasts only while a connection is
/// open. The context is registered on that same connection, so request scopes see the seeded rows.
/// </summary>
public class GeaAuthenticationTests
{
    /// <summary>
    /// Sent as "sub" in every token and echoed back as "id" by the probe.
    /// </summary>
    private const string UserId = "0f8fad5b-d9cb-469f-a165-70867728950e";

    /// <summary>
    /// Campaign 1 holds the account and its orders 10 and 11 (disabled); campaign 2 holds order 12,
    /// device 5 and customers 7 and 9; customer 8 shares 7's fiscal code in campaign 1.
    /// </summary>
    private static async Task<WebApplication> StartAsync(SqliteConnection connection)
    {
        // The services callback registers YardContext on the test's own open connection.
        var app = await TestHost.StartAsync(infrastructure => infrastructure.UseGeaAuthentication(),
                                            services: services => services.AddDbContext<YardContext>(options => options.UseSqlite(connection)));
        using var scope = app.Services.CreateScope();
        var yard = scope.ServiceProvider.GetRequiredService<YardContext>();
        // The database starts empty, so the schema is created from the model before seeding.
        yard.Database.EnsureCreated();
        // The account's Id is left unset. As the first row, it gets 1, the id the account
        // assertion expects.
        var account = new Account { Email = "ada@example.com", Role = 1, Area = 2, FirstName = "Ada" };
        yard.GestoCampaigns.AddRange(
            new GestoCampaign
            {
                Id = 1, Accounts = { account },
                Orders = { new Order { Id = 10, AccountsNavigation = { account } }, new Order { Id = 11, Disabled = true, AccountsNavigation = { account } } }
            },
            new GestoCampaign { Id = 2, Orders = { new Order { Id = 12 } } });
        // The device belongs to campaign 2, so a Device identity resolves to campaign 2 and its
        // order 12.
        yard.Devices.Add(new Device { Id = 5, Imei = "356938035643809", GestoCampaignId = 2 });
        // Customers 7 and 8 share a fiscal code but sit in different campaigns, so the campaign_id
        // claim decides which are matched.
        yard.Customers.AddRange(new Customer { Id = 7, Cf = "RSSMRA80A01H501U", GestoCampaignId = 2 },
                                new Customer { Id = 8, Cf = "RSSMRA80A01H501U", GestoCampaignId = 1 },
                                new Customer { Id = 9, Cf = "VRDLGU85B02F205X", GestoCampaignId = 2 });
        await yard.SaveChangesAsync();
        return app;
    }

    private static async Task<HttpResponseMessage> GetAsync(WebApplication app, string url, Dictionary<string, object> claims)
    {
        // This writes into the caller's dictionary, so a reused dictionary keeps the same sub.
        claims["sub"] = UserId;
        var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Authorization = new("Bearer", TestHost.GeaToken(claims));
        return await app.GetTestClient().SendAsync(request);
    }

    private static async Task<string> IdsAsync(WebApplication app, Dictionary<string, object> claims)
        => await (await GetAsync(app, "/v1/probe/gea", claims)).Content.ReadAsStringAsync();

    /// <summary>
    /// Builds the expected camelCase JSON in the order the probe writes its properties.
    /// </summary>
    private static string Ids(int deviceId, string customers, string campaigns, string orders)
        => $"{{\"id\":\"{UserId}\",\"deviceId\":{deviceId},\"customersId\":{customers},\"gestoCampaignsId\":{campaigns},\"ordersId\":{orders}}}";

    [Fact]
    public async Task EachIdentityTypeResolvesItsIdsFromTheRows()
    {
        await using var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        await using var app = await StartAsync(connection);
        var account = new Dictionary<string, object> { ["identity_type"] = "Account", ["email"] = "ada@example.com" };

        // lastName comes back as "" although the seed never sets it.
        Assert.Equal("{\"id\":1,\"role\":1,\"area\":2,\"firstName\":\"Ada\",\"lastName\":\"\"}",
                     await (await GetAsync(app, "/v1/probe/gea/account", account)).Content.ReadAsStringAsync());
        // Account: order 11 is disabled, so only 10 remains. There is no device (0) and no
        // customers.
        Assert.Equal(Ids(0, "[]", "[1]", "[10]"), await IdsAsync(app, account));
        // The device is found by the IMEI in preferred_username, and its campaign's order 12 is
        // included even though no account is linked to it.
        Assert.Equal(Ids(5, "[]", "[2]", "[12]"), await IdsAsync(app, new() { ["identity_type"] = "Device", ["preferred_username"] = "356938035643809" }));
        // With campaign_id [2], customer 8 is left out despite the same fiscal code. The orders
        // come from the order_id claim.
        Assert.Equal(Ids(0, "[7]", "[2]", "[12]"), await IdsAsync(app, new()
        {
            ["identity_type"] = "Customer", ["fiscal_code"] = "RSSMRA80A01H501U", ["campaign_id"] = new[] { 2 }, ["order_id"] = new[] { 12 }
        }));
        // Campaigns 1 and 2 match both customers. With no order_id claim the orders stay empty,
        // and they are not derived from the campaigns.
        Assert.Equal(Ids(0, "[7,8]", "[1,2]", "[]"), await IdsAsync(app, new()
        {
            ["identity_type"] = "Customer", ["fiscal_code"] = "RSSMRA80A01H501U", ["campaign_id"] = new[] { 1, 2 }
        }));
        // Anonymous resolves nothing: device 0 and three empty lists.
        Assert.Equal(Ids(0, "[]", "[]", "[]"), await IdsAsync(app, new() { ["identity_type"] = "Anonymous" }));
    }

    [Fact]
    public async Task AccountIdentityWithNoMatchingRowFails()
    {
        await using var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        await using var app = await StartAsync(connection);

        var response = await GetAsync(app, "/v1/probe/gea/account", new() { ["identity_type"] = "Account", ["email"] = "nobody@example.com" });

        // An Account email with no row ends as a server error, not as 401.
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
    }
}
