/*
 * Plain stand-in for the GEA identity sign-in service's package (not rebuilt): the application and
 * the user a GEA token names.
 */
using System;
using Aldavo.Gea.Identity.Model.Enums;

namespace Aldavo.Gea.Identity.Model;

public class GeaApplication
{
    public IdentityType IdentityType { get; init; }
}

public class GeaUser
{
    public Guid   Id       { get; init; }
    public string Email    { get; init; } = string.Empty;
    public string Username { get; init; } = string.Empty;
}
