/*
 * The GEA signed-in user (the default scheme, GEA being configured first): answers with the ids
 * that IGeaIdentifiedUser resolves from YardContext.
 */
using Aldavo.Labs.AspNetCore.ApiDocs.Attributes;
using Aldavo.Labs.AspNetCore.EndpointRouting;
using Aldavo.Labs.Infrastructure.Web.Authentication.ApplicationUser.Models;
using Aldavo.Labs.Infrastructure.Web.Authentication.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace Example.Endpoints.Gea;

[ApiVersion("2")]
public class Me(IGeaIdentifiedUser user) : EndpointBase
{
    /// <summary>
    /// Reports the GEA user of the request: account, device, customers, campaigns and orders.
    /// </summary>
    [HttpGet("me")]
    [ApiDocsSection("Identity")]
    [ApiDocsTag("GEA")]
    public IActionResult HandleAsync()
    {
        // Only an account identity has a YardAccount; an account with no row still fails on its campaigns.
        YardAccount? account = null;
        try { account = user.YardAccount; } catch (InvalidOperationException) { }

        return Ok(new { user.Id, Account = account, user.DeviceId, user.CustomersId, user.GestoCampaignsId, user.OrdersId });
    }
}
