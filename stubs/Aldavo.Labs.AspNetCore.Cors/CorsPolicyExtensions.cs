/*
 * Stand-in for the maker's package Aldavo.Labs.AspNetCore.Cors, which no registry serves: one
 * default CORS policy allowing any origin, header and method, through ASP.NET Core's CORS.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Aldavo.Labs.AspNetCore.Cors;

public static class CorsPolicyExtensions
{
    public static IServiceCollection AddCorsPolicy(this IServiceCollection services)
        => services.AddCors(options => options.AddDefaultPolicy(policy => policy.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod()));

    public static IApplicationBuilder UseCorsPolicy(this IApplicationBuilder app)
        => app.UseCors();
}
