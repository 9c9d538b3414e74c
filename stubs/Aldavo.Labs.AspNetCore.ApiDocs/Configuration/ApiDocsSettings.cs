/*
 * Stand-in for the maker's package Aldavo.Labs.AspNetCore.ApiDocs, which no registry serves: what
 * the API document takes from the host.
 */
namespace Aldavo.Labs.AspNetCore.ApiDocs.Configuration;

public class ApiDocsSettings
{
    /// <summary>
    /// Title of the OpenAPI document.
    /// </summary>
    public string Title { get; set; } = "API";
}
