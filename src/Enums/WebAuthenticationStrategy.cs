/*
 * Bit flags for authentication strategies; a value of 3 means both JWT and API key.
 */
using System;

namespace Aldavo.Labs.Infrastructure.Web.Enums;

[Flags]
public enum WebAuthenticationStrategy
{
    // No authentication stategy
    None = 0,
    // Json web token (used by GEA)
    JwtAuthentication = 1,
    // Default api key authentication
    ApiKeyAuthentication = 2,
}
