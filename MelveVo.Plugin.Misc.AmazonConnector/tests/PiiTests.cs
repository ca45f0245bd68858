/*
 * Tests the clean-up of Amazon personal data. Each test imports one Amazon order with PII access
 * on and backdates the stored AmazonPII row. It then runs AmazonCleanUpTask and reads back the
 * order's address and the PII rows that are left. The backdating must happen before the task runs,
 * because the row's age is the only thing that differs between the cases that get cleared and
 * those that are kept.
 */
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Xunit;

namespace MelveVo.Plugin.Misc.AmazonConnector.Tests;

public class PiiTests
{
    /// <summary>Imports one order with PII access on, and dates its PII row the given days back.</summary>
    private static async Task<Order> ImportWithPiiAsync(PluginHost host, int daysBack)
    {
        var order = await host.ImportOrderAsync(s => s.AccessPersonallyIdentifiableInformation = true);
        await host.InScopeAsync(async scope =>
        {
            var repository = scope.GetRequiredService<IRepository<AmazonPII>>();
            // If the import stored no PII row, this gives null and the next line throws, so the
            // test fails here rather than at an assertion.
            var pii = await repository.Table.FirstOrDefaultAsync(p => p.OrderId == order.Id);
            pii.CreatedOnUtc = DateTime.UtcNow.AddDays(-daysBack);
            await repository.UpdateAsync(pii);
        });
        return order;
    }

    private static async Task<Address> AddressAsync(PluginHost host, int id) => (await host.AllAsync<Address>()).Single(a => a.Id == id);

    [Fact]
    public async Task The_cleanup_clears_the_addresses_of_orders_whose_PII_is_older_than_30_days()
    {
        using (var host = new PluginHost())
        {
            var order = await ImportWithPiiAsync(host, 31);
            await host.RunTaskAsync<AmazonCleanUpTask>();

            var address = await AddressAsync(host, order.ShippingAddressId!.Value);
            // The name, both street lines and the phone are expected to be blanked, while City
            // stays "Seattle". The PII row itself is expected to be deleted.
            Assert.Equal(("", "", "", "", "", "Seattle"), (address.FirstName, address.LastName, address.Address1, address.Address2, address.PhoneNumber, address.City));
            Assert.Empty(await host.AllAsync<AmazonPII>());
        }

        // A new host starts from a fresh state. Two days is inside the 30-day window, so the
        // address and the row must stay.
        using (var host = new PluginHost())
        {
            var order = await ImportWithPiiAsync(host, 2);
            await host.RunTaskAsync<AmazonCleanUpTask>();

            Assert.Equal("Jane", (await AddressAsync(host, order.BillingAddressId)).FirstName);
            Assert.Single(await host.AllAsync<AmazonPII>());
        }
    }

    [Fact]
    public async Task With_PII_access_off_nothing_is_cleared()
    {
        using var host = new PluginHost();
        var order = await ImportWithPiiAsync(host, 31);
        // Access is switched off only after the import, so a 31-day-old row exists but the task is
        // still expected to leave it and the address untouched.
        await host.SettingsAsync(s => s.AccessPersonallyIdentifiableInformation = false);

        await host.RunTaskAsync<AmazonCleanUpTask>();

        Assert.Equal("Jane", (await AddressAsync(host, order.BillingAddressId)).FirstName);
        Assert.Single(await host.AllAsync<AmazonPII>());
    }
}
