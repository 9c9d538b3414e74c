/*
 * Plain stand-in for the GEA identity sign-in service's package (not rebuilt): the kinds of identity
 * an application signs in as.
 */
namespace Aldavo.Gea.Identity.Model.Enums;

public enum IdentityType
{
    Anonymous,
    Customer,
    Account,
    Device,
    Gateway
}
