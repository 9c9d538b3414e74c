/*
 * Stand-in for the maker's package Aldavo.Labs.AspNetCore.ApiDocs, which no registry serves: hands
 * on to NSwag for an OpenAPI document of the endpoints (/swagger/v1/swagger.json) and its UI
 * (/swagger).
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Aldavo.Labs.AspNetCore.ApiDocs.Configuration;

namespace Aldavo.Labs.AspNetCore.ApiDocs;

public static class ApiDocsExtensions
{
    public static IServiceCollection AddApiDocs(this IServiceCollection services, ApiDocsSettings settings)
        => services.AddOpenApiDocument(document => document.Title = settings.Title);

    public static IApplicationBuilder UseApiDocs(this IApplicationBuilder app)
        => app.UseOpenApi().UseSwaggerUi();
}
