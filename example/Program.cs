/*
 * The example host: every web feature of the library, GEA, JWT and API-key sign-in, and
 * authorization required by default. YardContext lives in the SQLite file named by the Yard
 * connection string; its schema is created on start when missing, with no rows.
 */
using Aldavo.Labs.Data.YardEntities;
using Aldavo.Labs.Infrastructure.Web;
using Aldavo.Labs.Infrastructure.Web.Authentication.ApplicationUser;
using Aldavo.Labs.Infrastructure.Web.Authentication.Interfaces;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddDbContext<YardContext>(options => options.UseSqlite(builder.Configuration.GetConnectionString("Yard")));
builder.Services.AddLabsInfrastructure(infrastructure => infrastructure
    .ConfigureRequestLocalization("en-US", "it-IT")
    .ConfigureApiDocs(docs => docs.Title = "Example API")
    .ConfigureJsonSerializer(json => json.NullValueHandling = NullValueHandling.Ignore)
    .UseGeaAuthentication()
    .UseJwtAuthentication<IJwtIdentifiedUser, JwtIdentifiedUser>()
    .UseApiKeyAuthentication("ApiKey", options =>
    {
        options.HeaderName = "X-Api-Key";
        options.QueryParam = "apikey";
        options.ApiKey     = builder.Configuration["ApiKey"];
    })
    .IsRequiringEndpointAuthorizationByDefault());

var app = builder.Build();

using (var scope = app.Services.CreateScope())
    scope.ServiceProvider.GetRequiredService<YardContext>().Database.EnsureCreated();

app.UseLabsInfrastructure();
app.Run();
