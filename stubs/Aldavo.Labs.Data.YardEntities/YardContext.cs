/*
 * Stand-in for the maker's package Aldavo.Labs.Data.YardEntities, which no registry serves: the EF
 * Core context of accounts, devices, customers, campaigns and orders, with only the columns the
 * library reads. A campaign has many orders; campaigns and orders each link to many accounts.
 */
using Microsoft.EntityFrameworkCore;
using Aldavo.Labs.Data.YardEntities.Entities;

namespace Aldavo.Labs.Data.YardEntities;

public class YardContext(DbContextOptions<YardContext> options) : DbContext(options)
{
    public DbSet<Account>       Accounts       => Set<Account>();
    public DbSet<Device>        Devices        => Set<Device>();
    public DbSet<Customer>      Customers      => Set<Customer>();
    public DbSet<GestoCampaign> GestoCampaigns => Set<GestoCampaign>();
    public DbSet<Order>         Orders         => Set<Order>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Accounts have no navigation back, so both links are named here as many-to-many.
        modelBuilder.Entity<GestoCampaign>().HasMany(gc => gc.Accounts).WithMany();
        modelBuilder.Entity<Order>().HasMany(o => o.AccountsNavigation).WithMany();
    }
}
