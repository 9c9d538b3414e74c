/*
 * Stand-in for the maker's package Aldavo.Labs.AspNetCore.EndpointRouting, which no registry serves:
 * registers MVC controllers and routes each EndpointBase class of the endpoints namespace at
 * [prefix/]v{version}/{namespace below the endpoints namespace, kebab-case}/ plus the template of
 * its Http*Attribute.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.Extensions.DependencyInjection;
using Aldavo.Labs.AspNetCore.ApiDocs.Attributes;
using Aldavo.Labs.AspNetCore.EndpointRouting.Configuration;
using Aldavo.Labs.Utilities.Extensions.Strings;

namespace Aldavo.Labs.AspNetCore.EndpointRouting;

public static class EndpointRoutingExtensions
{
    /// <summary>
    /// Registers controllers (with views in ControllerMvc mode), applies mvcOptions and routes the
    /// endpoint classes.
    /// </summary>
    public static IMvcBuilder AddEndpointRoutingControllers(
        this IServiceCollection services,
        EndpointRoutingMode     mode,
        string                  endpointsNamespace,
        string?                 globalPrefix,
        Action<MvcOptions>?     mvcOptions)
    {
        void Configure(MvcOptions options)
        {
            options.Conventions.Add(new EndpointRouteConvention(endpointsNamespace, globalPrefix));
            mvcOptions?.Invoke(options);
        }

        return mode == EndpointRoutingMode.ControllerMvc
            ? services.AddControllersWithViews(Configure)
            : services.AddControllers(Configure);
    }

    /// <summary>
    /// Gives each endpoint class its route prefix; its actions add their own templates.
    /// </summary>
    private sealed class EndpointRouteConvention(string endpointsNamespace, string? globalPrefix) : IControllerModelConvention
    {
        public void Apply(ControllerModel controller)
        {
            Type    type      = controller.ControllerType;
            string  ns        = type.Namespace ?? string.Empty;
            if (!type.IsSubclassOf(typeof(EndpointBase))
                || !(ns == endpointsNamespace || ns.StartsWith(endpointsNamespace + ".")))
            {
                return;
            }

            string version = type.GetCustomAttribute<ApiVersionAttribute>(true)?.ToString() ?? "1";
            var segments = ns[endpointsNamespace.Length..]
                           .Split('.', StringSplitOptions.RemoveEmptyEntries)
                           .Select(s => s.ToKebabCase())
                           .Prepend("v" + version);
            if (!string.IsNullOrEmpty(globalPrefix)) segments = segments.Prepend(globalPrefix.Trim('/'));

            var route = new AttributeRouteModel { Template = string.Join("/", segments) };
            foreach (SelectorModel selector in controller.Selectors)
            {
                selector.AttributeRouteModel = AttributeRouteModel.CombineAttributeRouteModel(route, selector.AttributeRouteModel);
            }
        }
    }
}
