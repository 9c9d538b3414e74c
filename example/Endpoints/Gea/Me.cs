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
        // Campaigns and orders are read first: an account identity with no account row throws there.
        var answer = new { user.Id, user.DeviceId, user.CustomersId, user.GestoCampaignsId, user.OrdersId };

        // Only an account identity has a YardAccount.
        YardAccount? account = null;
        try { account = user.YardAccount; } catch (InvalidOperationException) { }

        return Ok(new { answer.Id, Account = account, answer.DeviceId, answer.CustomersId, answer.GestoCampaignsId, answer.OrdersId });
    }
}
