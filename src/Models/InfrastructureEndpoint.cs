/*
 * Describes one endpoint class for documentation listings by reflecting over the class and its
 * public HandleAsync method. The constructor only locates that method, and every other property is
 * recomputed from reflection on each read, so nothing is cached. Namespace, Name and FullName are
 * kept out of JSON, while the remaining public properties appear in it.
 */
using Namotion.Reflection;
using Aldavo.Labs.AspNetCore.ApiDocs.Attributes;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using Aldavo.Labs.Utilities.Extensions.Strings;

namespace Aldavo.Labs.Infrastructure.Web.Models;

/// <summary>
/// Addresses take the form /{Version}/{BaseUrl}/{template}. With base namespace App.Endpoints,
/// class namespace App.Endpoints.Users.Admin, no ApiVersion attribute and template list, the result
/// is /v1/ then Users and Admin, each passed through ToKebabCase and joined by slashes, then /list.
/// A missing template leaves a trailing slash. A class namespace equal to the base namespace keeps
/// all of its segments, because the base is matched only together with its trailing dot.
/// </summary>
public class InfrastructureEndpoint
{
    /// <summary>
    /// Default name of the Handler Method
    /// </summary>
    private const string HandlerMethodName = "HandleAsync";
    
    /// <summary>
    /// The target endpoint namespace
    /// </summary>
    private readonly string _endpointNamespace;
    
    /// <summary>
    /// The endpoint class type
    /// </summary>
    private readonly Type _endpointClass;

    /// <summary>
    /// Reflection Handle Method Instance
    /// </summary>
    private readonly MethodInfo _endpointHandler;
    
    /// <summary>
    /// Instantiate an endpoint remap class
    /// </summary>
    /// <param name="endpointsNamespace">The endpoints namespace</param>
    /// <param name="endpointClass">Target endpoint class instance</param>
    /// <exception cref="InvalidOperationException">Thrown when the target class not following the endpoint rules</exception>
    public InfrastructureEndpoint(string endpointsNamespace, Type endpointClass)
    {
        // Both fields are set before the handler lookup because the error message below reads
        // FullName, which needs _endpointClass.
        _endpointNamespace = endpointsNamespace;
        _endpointClass = endpointClass;
        
        // Only public methods with exactly this name match; if several overloads exist, GetMethod
        // throws an ambiguity error instead of choosing one.
        _endpointHandler = _endpointClass.GetMethod(HandlerMethodName) 
                           ?? throw new InvalidOperationException(FullName + " doesn't have method " + HandlerMethodName);
    }

    /// <summary>
    ///     Get the Endpoint namespace
    /// </summary>
    /// <remarks>
    ///     Not dumped to JSON
    /// </remarks>
    [JsonIgnore]
    public string Namespace => _endpointClass.Namespace ?? string.Empty;

    /// <summary>
    ///     Get the Endpoint name
    /// </summary>
    /// <remarks>
    ///     Not dumped to JSON
    /// </remarks>
    [JsonIgnore]
    public string Name => _endpointClass.Name;

    /// <summary>
    ///     Get the Endpoint name including the namespace
    /// </summary>
    /// <remarks>
    ///     Not dumped to JSON
    /// </remarks>
    [JsonIgnore]
    public string FullName => Namespace + "." + Name;

    /// <summary>
    ///     Get the Endpoint summary
    /// </summary>
    public string Summary
    {
        get
        {
            // Reads the summary from the handler's XML documentation, then strips surrounding
            // whitespace and any trailing newline.
            var summary = _endpointHandler.GetXmlDocsSummary().Trim();
            return Regex.Replace(summary, "\\n$", "");
        }
    }

    /// <summary>
    ///     Get the user friendly name of the Endpoint
    /// </summary>
    /// <remarks>
    ///     Removes the base namespace
    /// </remarks>
    public string FriendlyName => FullName.Replace(_endpointNamespace + ".", "");

    /// <summary>
    ///     Get the base URL of the endpoint
    /// </summary>
    public string BaseUrl => string.Join("/", Namespace.Replace(_endpointNamespace + ".", "")
        .Split(".", StringSplitOptions.RemoveEmptyEntries)
        .Select(n => n.ToKebabCase()));
    
    /// <summary>
    ///     Get the endpoint section name
    /// </summary>
    public string Section => _endpointHandler.GetCustomAttribute<ApiDocsSectionAttribute>()?.Name ?? "No Section";

    /// <summary>
    ///     Get the endpoint tag
    /// </summary>
    public string Tag => _endpointHandler.GetCustomAttribute<ApiDocsTagAttribute>()?.Name ?? "No Tag";

    /// <summary>
    ///     Get the endpoint version
    /// </summary>
    public string Version => "v" + (_endpointClass.GetCustomAttribute<ApiVersionAttribute>(true)?.ToString() ?? "1");

    /// <summary>
    ///     Get all endpoints urls instance
    /// </summary>
    public IEnumerable<InfrastructureEndpointUrl> Urls =>
        _endpointHandler.GetCustomAttributes<Microsoft.AspNetCore.Mvc.Routing.HttpMethodAttribute>()
            .Select(
                methodAttribute => new InfrastructureEndpointUrl
                {
                    AllowedMethods = methodAttribute.HttpMethods,
                    Url = $"/{Version}/{BaseUrl}/{methodAttribute.Template ?? string.Empty}"
                }
            );
}
