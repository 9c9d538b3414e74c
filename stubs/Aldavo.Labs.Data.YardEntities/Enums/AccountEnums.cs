/*
 * Stand-in for the maker's package Aldavo.Labs.Data.YardEntities, which no registry serves: the
 * values of an account's Role and Area columns.
 */
namespace Aldavo.Labs.Data.YardEntities.Enums;

public enum AccountRole
{
    User,
    Administrator
}

public enum AccountArea
{
    None,
    Sales,
    Support
}
