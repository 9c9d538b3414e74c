/*
 * Stand-in for the maker's package Aldavo.Labs.AspNetCore.Middlewares.SecurityHeaders, which no
 * registry serves: sets standard security headers on every response.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Aldavo.Labs.AspNetCore.Middlewares.SecurityHeaders;

public static class SecurityHeadersExtensions
{
    public static IServiceCollection AddSecurityHeaders(this IServiceCollection services)
        => services.AddSingleton<SecurityHeadersMiddleware>();

    public static IApplicationBuilder UseSecurityHeadersMiddleware(this IApplicationBuilder app)
        => app.UseMiddleware<SecurityHeadersMiddleware>();
}

/// <summary>
/// Adds the headers before the rest of the pipeline runs, so every answer carries them.
/// </summary>
public class SecurityHeadersMiddleware : IMiddleware
{
    public Task InvokeAsync(HttpContext context, RequestDelegate next)
    {
        context.Response.Headers["X-Content-Type-Options"] = "nosniff";
        context.Response.Headers["X-Frame-Options"]        = "DENY";
        context.Response.Headers["Referrer-Policy"]        = "no-referrer";
        return next(context);
    }
}
