/*
 * Account data resolved for the caller. Id, role and area are fixed at construction, while the
 * display names stay settable.
 */
using Aldavo.Labs.Data.YardEntities.Enums;

namespace Aldavo.Labs.Infrastructure.Web.Authentication.ApplicationUser.Models;

public class YardAccount
{

public readonly int         Id;
public readonly AccountRole Role;
public readonly AccountArea Area;

public string FirstName { get; set; }
public string LastName  { get; set; }

public YardAccount(int id, AccountRole role, AccountArea area) 
{
    Id      = id;
    Role    = role;
    Area    = area;
}

}
