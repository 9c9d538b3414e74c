/*
 * Stand-in for the maker's package Aldavo.Labs.Data.YardEntities, which no registry serves: the
 * entities of YardContext, with only the columns the library reads.
 */
using System.Collections.Generic;

namespace Aldavo.Labs.Data.YardEntities.Entities;

public class Account
{
    public int     Id        { get; set; }
    public string  Email     { get; set; } = string.Empty;
    public int     Role      { get; set; }
    public int     Area      { get; set; }
    public string? FirstName { get; set; }
    public string? LastName  { get; set; }
}

public class Device
{
    public int    Id              { get; set; }
    public string Imei            { get; set; } = string.Empty;
    public int?   GestoCampaignId { get; set; }
}

public class Customer
{
    public int    Id              { get; set; }
    public string Cf              { get; set; } = string.Empty;
    public int    GestoCampaignId { get; set; }
}

public class GestoCampaign
{
    public int                  Id       { get; set; }
    public ICollection<Account> Accounts { get; set; } = new List<Account>();
    public ICollection<Order>   Orders   { get; set; } = new List<Order>();
}

public class Order
{
    public int                  Id                 { get; set; }
    public bool                 Disabled           { get; set; }
    public ICollection<Account> AccountsNavigation { get; set; } = new List<Account>();
}
