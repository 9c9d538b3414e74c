/*
 * Plain stand-in for the GEA identity sign-in service's package (not rebuilt): a JwtBearer scheme
 * that validates HS256 tokens against the GeaIdentity configuration section (Key, Issuer,
 * Audience), and the request's GEA user read from that scheme's claims. The claim names are this
 * stand-in's own: sub, email, preferred_username, identity_type, fiscal_code, campaign_id and
 * order_id (the last two once per id).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.IdentityModel.Tokens;
using Aldavo.Gea.Identity.Model;
using Aldavo.Gea.Identity.Model.Enums;

namespace Aldavo.Gea.Identity.JwtBearer;

public static class GeaIdentityJwtBearerExtensions
{
    public const string SchemeName = "GeaIdentity.Scheme";

    /// <summary>
    /// Registers the GeaIdentity.Scheme bearer scheme and the scoped GeaIdentityUser.
    /// </summary>
    public static AuthenticationBuilder AddGeaIdentityJwtBearer(this AuthenticationBuilder builder)
    {
        builder.Services.TryAddScoped<GeaIdentityUser>();
        builder.Services.AddOptions<JwtBearerOptions>(SchemeName).Configure<IConfiguration>((options, configuration) =>
        {
            IConfigurationSection section = configuration.GetSection("GeaIdentity");
            options.MapInboundClaims          = false;
            options.TokenValidationParameters = new TokenValidationParameters
            {
                IssuerSigningKey   = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(section["Key"] ?? string.Empty)),
                ValidAlgorithms    = [SecurityAlgorithms.HmacSha256],
                ValidIssuer        = section["Issuer"],
                ValidAudience      = section["Audience"],
                AuthenticationType = SchemeName
            };
        });
        return builder.AddJwtBearer(SchemeName, _ => { });
    }
}

/// <summary>
/// The request's GEA identity: only the identity that GeaIdentity.Scheme signed in counts.
/// </summary>
public class GeaIdentityUser(IHttpContextAccessor accessor)
{
    private ClaimsIdentity? Identity => accessor.HttpContext?.User.Identities
                                                .FirstOrDefault(i => i.IsAuthenticated && i.AuthenticationType == GeaIdentityJwtBearerExtensions.SchemeName);

    private string? Claim(string type) => Identity?.FindFirst(type)?.Value;

    private IEnumerable<int> Ids(string type) => Identity?.FindAll(type).Select(c => int.Parse(c.Value)).ToArray() ?? [];

    public bool IsAuthenticated => Identity != null;

    [MemberNotNullWhen(true, nameof(Application))]
    public bool HasApplication => Application != null;

    /// <summary>
    /// Null when the token names no known identity_type.
    /// </summary>
    public GeaApplication? Application => Enum.TryParse(Claim("identity_type"), true, out IdentityType type)
                                              ? new GeaApplication { IdentityType = type }
                                              : null;

    public GeaUser User => new()
    {
        Id       = Guid.TryParse(Claim("sub"), out Guid id) ? id : Guid.Empty,
        Email    = Claim("email") ?? string.Empty,
        Username = Claim("preferred_username") ?? string.Empty
    };

    public string? FiscalCode => Claim("fiscal_code");

    public IEnumerable<int> GestoCampaignsId => Ids("campaign_id");

    public IEnumerable<int> OrdersId => Ids("order_id");
}
