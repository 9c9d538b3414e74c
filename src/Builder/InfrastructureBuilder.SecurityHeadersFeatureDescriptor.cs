/*
 * Registers the security-headers services when the SecurityHeaders feature is enabled.
 */
using Microsoft.Extensions.DependencyInjection;
using Aldavo.Labs.AspNetCore.Middlewares.SecurityHeaders;
using Aldavo.Labs.Infrastructure.Web.Enums;

namespace Aldavo.Labs.Infrastructure.Web.Builder;

public partial class InfrastructureBuilder
{
    /// <summary>
    /// Add the SecurityHeader Middleware
    /// </summary>
    private InfrastructureBuilder AddSecurityHeaders(IServiceCollection services)
    {
        services.AddSecurityHeaders();
        return this;
    }
}
