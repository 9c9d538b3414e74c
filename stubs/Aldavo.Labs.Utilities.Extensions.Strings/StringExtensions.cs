/*
 * Stand-in for the maker's package Aldavo.Labs.Utilities.Extensions.Strings, which no registry
 * serves: string case conversions.
 */
using System.Text.RegularExpressions;

namespace Aldavo.Labs.Utilities.Extensions.Strings;

public static class StringExtensions
{
    /// <summary>
    /// "UserProfiles" gives "user-profiles", "ApiKeys" gives "api-keys" and "XMLFiles" gives
    /// "xml-files".
    /// </summary>
    public static string ToKebabCase(this string value)
        => Regex.Replace(value, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", "-").ToLowerInvariant();
}
