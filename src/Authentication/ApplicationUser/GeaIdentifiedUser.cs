/*
 * Resolves the signed-in identity held by a GeaIdentityUser to ids in YardContext: an account, a
 * device, customer rows, and campaign and order ids. Which lookups apply depends on the
 * application identity type, which falls back to Anonymous when there is no application. Each
 * result is loaded on first read through a Lazy and then reused for the life of the instance. The
 * loaders read one another's properties: account and device campaigns need the account or device
 * lookup, and customers and device orders need the campaigns.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Aldavo.Gea.Identity.JwtBearer;
using Aldavo.Gea.Identity.Model.Enums;
using Aldavo.Labs.AspNetCore.Abstractions;
using Aldavo.Labs.Data.YardEntities;
using Aldavo.Labs.Data.YardEntities.Entities;
using Aldavo.Labs.Data.YardEntities.Enums;
using Aldavo.Labs.Infrastructure.Web.Authentication.ApplicationUser.Models;
using Aldavo.Labs.Infrastructure.Web.Authentication.Interfaces;
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace Aldavo.Labs.Infrastructure.Web.Authentication.ApplicationUser;

public class GeaIdentifiedUser : ServiceResolver, IGeaIdentifiedUser
{

// Related Services
private readonly GeaIdentityUser _geaIdentityUser;
private readonly YardContext _yardContext;

/// <summary>
/// Lazy built this way runs each loader at most once, even under concurrent reads. An exception
/// thrown by a loader is cached and rethrown on every later read.
/// </summary>
private readonly Lazy<YardAccount?>      _lazyYardAccount;
private readonly Lazy<int>               _lazyDeviceId;
private readonly Lazy<IEnumerable<int>>  _lazyCustomersId;
private readonly Lazy<IEnumerable<int>>  _lazyGestoCampaignsId;
private readonly Lazy<IEnumerable<int>>  _lazyOrdersId;

// Shortcuts
private IdentityType          IdentityType  => _geaIdentityUser.HasApplication ? _geaIdentityUser.Application.IdentityType : IdentityType.Anonymous;

public GeaIdentifiedUser(GeaIdentityUser geaIdentityUser, YardContext yardContext, IServiceProvider provider) : base(provider)
{
    _geaIdentityUser = geaIdentityUser;
    _yardContext = yardContext;

    _lazyYardAccount      = new Lazy<YardAccount?>(LoadAccount);
    _lazyDeviceId         = new Lazy<int>(LoadDeviceId);
    _lazyCustomersId      = new Lazy<IEnumerable<int>>(LoadCustomersId);
    _lazyGestoCampaignsId = new Lazy<IEnumerable<int>>(LoadGestoCampaignsId);
    _lazyOrdersId         = new Lazy<IEnumerable<int>>(LoadOrdersId);
}

/// <summary>
/// Nothing to prepare, since every value comes from the injected identity and is loaded on first
/// access.
/// </summary>
public Task InitializeAsync(HttpContext context, CancellationToken cancellationToken = default)
{
    return Task.CompletedTask;
}

#region IApplicationUser Implementation
public bool IsAuthenticated => _geaIdentityUser.IsAuthenticated;
/// <summary>
/// Unauthenticated callers get Guid.Empty rather than an exception.
/// </summary>
public Guid Id              => IsAuthenticated ? _geaIdentityUser.User.Id : Guid.Empty;
#endregion

#region IGeaIdentifiedUser Implementation
/// <summary>
/// Throws instead of returning null when the identity is not an account, or when no account row
/// matches its email.
/// </summary>
public YardAccount       YardAccount        => _lazyYardAccount.Value ?? throw new InvalidOperationException("Current GeaIdentified user is not related to a valid Account");
public int               DeviceId           => _lazyDeviceId.Value;
public IEnumerable<int>  CustomersId        => _lazyCustomersId.Value;
public IEnumerable<int>  GestoCampaignsId   => _lazyGestoCampaignsId.Value;
public IEnumerable<int>  OrdersId           => _lazyOrdersId.Value;
#endregion

#region Helpers
/// <summary>
/// Matches the account by the token email and projects only the needed columns. Null first or last
/// names become empty strings.
/// </summary>
private YardAccount? LoadAccount()
{
    // Not registered as an account
    if (!_geaIdentityUser.IsAuthenticated || IdentityType != IdentityType.Account) { return null; }

    var account = _yardContext
                  .Accounts
                  .AsNoTracking()
                  .Where(a => a.Email == _geaIdentityUser.User.Email)
                  .Select(a => new { a.Id, a.Role, a.Area, a.FirstName, a.LastName })
                  .FirstOrDefault();
    if (account == null) { return null; }

    return new YardAccount(account.Id, (AccountRole)account.Role, (AccountArea)account.Area) { FirstName = account.FirstName ?? string.Empty, LastName = account.LastName ?? string.Empty };
}

private int LoadDeviceId()
{
    // 0 means no device. It is returned for non-device identities, and also when no Imei equals
    // the token username, because First throws on an empty result and the catch turns that into 0.
    // Any other query failure, such as a lost connection, is thrown to the caller.
    if (!_geaIdentityUser.IsAuthenticated || IdentityType != IdentityType.Device) { return 0; }

    try
    {
        return _yardContext
               .Devices
               .AsNoTracking()
               .Where(d => d.Imei == _geaIdentityUser.User.Username)
               .Select(d => d.Id)
               .First();
    }
    catch (InvalidOperationException)
    {
        return 0;
    }
}

/// <summary>
/// Works only for authenticated customer identities that have a fiscal code. Returns the ids of
/// customer rows with that fiscal code in one of the caller's campaigns, and an empty result when
/// the caller has no campaigns.
/// </summary>
private IEnumerable<int> LoadCustomersId()
{
    if (!_geaIdentityUser.IsAuthenticated
        || IdentityType != IdentityType.Customer
        || string.IsNullOrEmpty(_geaIdentityUser.FiscalCode)
    )
    {
        return Array.Empty<int>();
    }

    if (!GestoCampaignsId.Any()) { return Array.Empty<int>(); }

    // Fixes the campaigns in an array so the query below can use Length and Contains on a stable
    // list.
    var campaigns = GestoCampaignsId as int[] ?? GestoCampaignsId.ToArray();

    var entities = _yardContext.Customers
                               .AsNoTracking()
                               .Where(c => c.Cf == _geaIdentityUser.FiscalCode);

    // One campaign gives a plain equality filter, e.g. [7] yields GestoCampaignId == 7. Several
    // campaigns, e.g. [3, 5], yield a Contains filter that EF Core translates to an IN list.
    entities = campaigns.Length == 1
                   ? entities.Where(c => c.GestoCampaignId == campaigns.First())
                   : entities.Where(c => campaigns.Contains(c.GestoCampaignId));

    return entities.Select(c => c.Id).ToArray();
}

private IEnumerable<int> LoadGestoCampaignsId()
{
    // Customer and Gateway identities take campaigns straight from the token identity. Accounts
    // and devices are looked up in the database.
    switch (IdentityType)
    {
        case IdentityType.Anonymous:
            return Array.Empty<int>();

        case IdentityType.Customer:
            return _geaIdentityUser.GestoCampaignsId;

        case IdentityType.Account:
            // Reading YardAccount here throws if no account matches, and the Lazy then caches that
            // failure.
            return _yardContext.GestoCampaigns
                               .AsNoTracking()
                               .Where(gc => gc.Accounts.Any(a => a.Id == YardAccount.Id))
                               .Select(gc => gc.Id)
                               .ToArray();

        case IdentityType.Device:
            // Yields at most the device's own campaign. A device without a campaign yields an
            // empty array.
            return _yardContext.Devices
                               .AsNoTracking()
                               .Where(d => d.Id == DeviceId && d.GestoCampaignId.HasValue)
                               .Select(d => d.GestoCampaignId!.Value)
                               .ToArray();

        case IdentityType.Gateway:
            return _geaIdentityUser.GestoCampaignsId;

        default:
            // Any IdentityType value not listed ends here, and the Lazy rethrows this exception on
            // later reads.
            throw new ArgumentOutOfRangeException(nameof(IdentityType));
    }
}

private IEnumerable<int> LoadOrdersId()
{
    // Same split as for campaigns: customers and gateways use the ids supplied by the token, and
    // the other kinds use database lookups.
    switch (IdentityType)
    {
        case IdentityType.Anonymous:
            return Array.Empty<int>();

        case IdentityType.Customer:
            return _geaIdentityUser.OrdersId;

        case IdentityType.Account:
            // Keeps only orders linked to the account that are not disabled.
            return _yardContext.Orders
                               .AsNoTracking()
                               .Where(o => o.AccountsNavigation.Any(a => a.Id == YardAccount.Id) && !o.Disabled)
                               .Select(o => o.Id)
                               .ToArray();

        case IdentityType.Device:
            // Device orders are all orders of the device's campaigns, so this reads
            // GestoCampaignsId, and through it DeviceId, first.
            return _yardContext.GestoCampaigns
                               .AsNoTracking()
                               .Where(gc => GestoCampaignsId.Contains(gc.Id))
                               .SelectMany(gc => gc.Orders)
                               .Select(o => o.Id)
                               .ToArray();

        case IdentityType.Gateway:
            return _geaIdentityUser.OrdersId;

        default:
            throw new ArgumentOutOfRangeException(nameof(IdentityType));
    }
}
#endregion

}
