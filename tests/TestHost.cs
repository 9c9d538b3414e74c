/*
 * Starts a WebApplication on TestServer that joins the library as a host does, with the tests'
 * endpoint classes and the settings in the tests' appsettings.json, and signs tokens for it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Aldavo.Labs.Infrastructure.Web.Builder;
using Aldavo.Labs.Infrastructure.Web.Enums;

namespace Aldavo.Labs.Infrastructure.Web.Tests;

internal static class TestHost
{
    public const string EndpointsNamespace = "Aldavo.Labs.Infrastructure.Web.Tests.Endpoints";
    public const string JwtKey             = "tests-jwt-signing-key-0123456789-0123456789-0123456789-0123456789";
    public const string GeaKey             = "tests-gea-signing-key-0123456789-0123456789";

    public static async Task<WebApplication> StartAsync(
        Action<InfrastructureBuilder> configure,
        WebFeature features = WebFeature.All,
        Action<IServiceCollection>? services = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            ApplicationName = typeof(TestHost).Assembly.GetName().Name,
            ContentRootPath = AppContext.BaseDirectory
        });
        builder.WebHost.UseTestServer();
        services?.Invoke(builder.Services);
        builder.Services.AddLabsInfrastructure(features, infrastructure => configure(infrastructure.SetEndpointNamespace(EndpointsNamespace)));
        var app = builder.Build();
        app.UseLabsInfrastructure();
        await app.StartAsync();
        return app;
    }

    /// <summary>
    /// An HS256 token; by default for the Jwt section of appsettings.json and valid for an hour.
    /// </summary>
    public static string Token(
        IDictionary<string, object>? claims = null,
        string key = JwtKey, string issuer = "tests-issuer", string audience = "tests-audience",
        DateTime? expires = null)
    {
        DateTime expiry = expires ?? DateTime.UtcNow.AddHours(1);
        return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer             = issuer,
            Audience           = audience,
            Claims             = claims ?? new Dictionary<string, object> { ["sub"] = "ada" },
            IssuedAt           = expiry.AddHours(-2),
            NotBefore          = expiry.AddHours(-2),
            Expires            = expiry,
            SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key)), SecurityAlgorithms.HmacSha256)
        });
    }

    /// <summary>
    /// A token of the GeaIdentity section of appsettings.json.
    /// </summary>
    public static string GeaToken(IDictionary<string, object> claims)
        => Token(claims, GeaKey, "tests-gea-issuer", "tests-gea-audience");
}
