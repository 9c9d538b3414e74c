/*
 * Options for the API-key scheme: where to read the key (a header, or an optional query parameter)
 * and how to check it, either against a fixed ApiKey or through a validator function.
 */
using System;
using Microsoft.AspNetCore.Authentication;
using Aldavo.Labs.Utilities.Guard;

namespace Aldavo.Labs.Infrastructure.Web.Authentication.Handlers.ApiKeyAuthorization;

public class ApiKeyAuthorizationHandlerOptions : AuthenticationSchemeOptions
{
    /// <summary>
    /// Name of the handler schema
    /// </summary>
    public string? SchemaName { get; set; }

    /// <summary>
    /// Name of the header that should be checked
    /// </summary>
    public string? HeaderName { get; set; }

    /// <summary>
    /// Name of the query param that contains the ApiKey
    /// </summary>
    public string? QueryParam { get; set; }

    /// <summary>
    /// ApiKey value
    /// </summary>
    public string? ApiKey { get; set; }

    /// <summary>
    /// ApiKey validator (when set, the ApiKey value is not required)
    /// </summary>
    public Func<string, bool>? ApiKeyValidator { get; set; }

    /// <summary>
    /// SchemaName and HeaderName are always checked. ApiKey is checked only when no ApiKeyValidator
    /// is set, so a validator alone is enough. QueryParam is never checked and stays optional.
    /// </summary>
    public override void Validate()
    {
        Guard.Against.NullOrEmpty(SchemaName, nameof(SchemaName), "Provided SchemaName is invalid");
        Guard.Against.NullOrEmpty(HeaderName, nameof(HeaderName), "Provided HeaderName is invalid");

        // Custom validator should be used, skip the check on ApiKey
        if (ApiKeyValidator != null) { return; }

        Guard.Against.NullOrEmpty(ApiKey, nameof(ApiKey), "Provided ApiKey is invalid");
    }
}
