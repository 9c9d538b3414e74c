/*
 * Bit flags for optional web features, each a distinct power of two, so All combines to 63.
 */
using System;

namespace Aldavo.Labs.Infrastructure.Web.Enums;

[Flags]
public enum WebFeature
{
    JsonSerializer         = 1,
    EndpointRouting        = 2,
    SecurityHeaders        = 4,
    CorsPolicy             = 8,
    CatchExceptionMiddleware = 16,
    ApiDocs                =32,
    // All the flags
    All = JsonSerializer | EndpointRouting | SecurityHeaders | CorsPolicy | CatchExceptionMiddleware | ApiDocs
}
