/*
 * Stand-in for the maker's package Aldavo.Labs.AspNetCore.Middlewares.ExceptionsMiddleware, which no
 * registry serves: catches an exception thrown further down the pipeline, logs it and answers 500
 * with a small JSON body.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Aldavo.Labs.AspNetCore.Middlewares.ExceptionsMiddleware;

public static class ExceptionMiddlewareExtensions
{
    public static IServiceCollection AddExceptionMiddleware(this IServiceCollection services)
        => services.AddSingleton<ExceptionMiddleware>();

    public static IApplicationBuilder UseExceptionMiddleware(this IApplicationBuilder app)
        => app.UseMiddleware<ExceptionMiddleware>();
}

public class ExceptionMiddleware(ILogger<ExceptionMiddleware> logger) : IMiddleware
{
    public async Task InvokeAsync(HttpContext context, RequestDelegate next)
    {
        try
        {
            await next(context);
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Unhandled exception on {Method} {Path}", context.Request.Method, context.Request.Path);
            // Once the answer has started, its status can no longer change.
            if (context.Response.HasStarted) throw;

            context.Response.StatusCode = StatusCodes.Status500InternalServerError;
            await context.Response.WriteAsJsonAsync(new { error = "An unexpected error occurred", traceId = context.TraceIdentifier });
        }
    }
}
