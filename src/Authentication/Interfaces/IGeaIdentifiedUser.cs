/*
 * Contract for a Guid-keyed application user that also acts as a service resolver, exposing the
 * caller's account, device id, and the customer, campaign and order ids tied to it.
 */
using Aldavo.Labs.AspNetCore.Abstractions;
using Aldavo.Labs.Infrastructure.Web.Authentication.ApplicationUser.Models;
using System;
using System.Collections.Generic;

namespace Aldavo.Labs.Infrastructure.Web.Authentication.Interfaces;

public interface IGeaIdentifiedUser : IApplicationUser<Guid>, IServiceResolver
{
    YardAccount      YardAccount           { get; }
    int              DeviceId              { get; }
    IEnumerable<int> CustomersId           { get; }
    IEnumerable<int> GestoCampaignsId      { get; }
    IEnumerable<int> OrdersId              { get; }
}
