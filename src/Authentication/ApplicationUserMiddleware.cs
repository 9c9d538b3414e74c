/*
 * Runs before later middleware on each request and lets every registered application-user object
 * initialize itself from the HttpContext. The builder adds one IApplicationUser mapping per JWT
 * descriptor, and this class resolves them all and waits for their initialization before passing
 * the request on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Aldavo.Labs.Infrastructure.Web.Authentication.Interfaces;

namespace Aldavo.Labs.Infrastructure.Web.Authentication;

/// <summary>
/// The HttpMiddleware extending the functionality of the ApplicationUser object.
/// </summary>
public class ApplicationUserMiddleware : IMiddleware
{
    /// <summary>
    /// One entry per IApplicationUser registration, resolved once for this middleware instance.
    /// </summary>
    private readonly IEnumerable<IApplicationUser> _applicationUsers;

    /// <summary>
    /// Create the instance of the class
    /// </summary>
    /// <param name="provider">The provider (MVC Provider)</param>
    public ApplicationUserMiddleware(IServiceProvider provider)
    {
        // Registered as scoped, so the provider here is the request's scope and the users match
        // the scoped instances that controllers receive.
        _applicationUsers = provider.GetServices<IApplicationUser>();
    }

    /// <summary>
    /// Called by the request pipeline to perform the Invocation.
    /// </summary>
    /// <param name="context">The HttpContext</param>
    /// <param name="next">The delegate of the next method to be called.</param>
    public async Task InvokeAsync(HttpContext context, RequestDelegate next)
    {
        // Initializations run concurrently. If one faults, the await throws and the next delegate
        // is not called. With no users registered, WhenAll completes at once.
        await Task.WhenAll(_applicationUsers.Select(a => a.InitializeAsync(context)));
        
        // Call the next one
        await next(context);
    }

}
