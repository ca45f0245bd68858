/*
 * Runs AmazonConnectorTask against Amazon orders and items supplied through PluginHost.AmazonData,
 * then reads back what the sync stored: orders, items, notes, customers, products and the debug
 * log. AmazonOrder and AmazonItem come from PluginHost through the static import and build the
 * Amazon records. SettingsAsync and ImportOrderAsync prepare a host before a run. The tests cover
 * which statuses are imported, totals and tax, product matching by the ProductKey setting, unknown
 * items, the choice of customer, repeated syncs, and the disabled case.
 */
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Services.Configuration;
using Xunit;
using static MelveVo.Plugin.Misc.AmazonConnector.Tests.PluginHost;

namespace MelveVo.Plugin.Misc.AmazonConnector.Tests;

public class OrderSyncTests
{
    /// <summary>
    /// In a fresh host the mug gets id 1 and can be matched by id, SKU, part number or GTIN.
    /// </summary>
    private static Product Mug() => new()
    {
        Name = "Coffee mug", Sku = "SKU-1", ManufacturerPartNumber = "MPN-1", Gtin = "GTIN-1", Price = 12.99m, StockQuantity = 10,
        ManageInventoryMethod = ManageInventoryMethod.ManageStock, Published = true
    };

    [Fact]
    public async Task The_sync_imports_new_orders_with_customer_totals_items_and_notes()
    {
        using var host = new PluginHost();
        await host.InsertAsync(Mug());
        await host.SettingsAsync(s => { s.ProductKey = ProductKey.Sku; s.showDebugInfo = true; });
        // Of the four orders, only the Unshipped and Shipped ones are imported; the Pending and
        // Canceled orders are not.
        host.AmazonData(
            new[] { AmazonOrder("A-1", "Unshipped", "44.97"), AmazonOrder("A-2", "Shipped"), AmazonOrder("A-3", "Pending"), AmazonOrder("A-4", "Canceled") },
            new()
            {
                ["A-1"] = new[] { AmazonItem("SKU-1", "B01", 2, "25.98", tax: "2.00"), AmazonItem("SKU-NEW", "B02", 1, "14.99", tax: "1.00", taxByMarketplace: true) },
                ["A-2"] = new[] { AmazonItem("SKU-3", "B03", 1, "10.00") }
            });

        await host.RunTaskAsync<AmazonConnectorTask>();

        var orders = await host.AllAsync<Order>();
        Assert.Equal(new[] { 44.97m, 10m }, orders.Select(o => o.OrderTotal));
        // A-1: the subtotal including tax, 41.97, is 25.98 + 15.99; excluding tax, 38.97 is 23.98
        // + 14.99; the tax of 3 is 2.00 + 1.00. The total of 44.97 is the one given for the Amazon
        // order.
        Assert.Equal((41.97m, 38.97m, 3m), (orders[0].OrderSubtotalInclTax, orders[0].OrderSubtotalExclTax, orders[0].OrderTax));
        // Amazon's Unshipped becomes NotYetShipped and Shipped stays Shipped. Every imported order
        // is processing, paid and in USD.
        Assert.Equal(new[] { ShippingStatus.NotYetShipped, ShippingStatus.Shipped }, orders.Select(o => o.ShippingStatus));
        Assert.All(orders, o => Assert.Equal((OrderStatus.Processing, PaymentStatus.Paid, "USD"), (o.OrderStatus, o.PaymentStatus, o.CustomerCurrencyCode)));
        Assert.Equal(new[] { "Amazon Order ID: A-1", "Amazon Order ID: A-2" }, (await host.AllAsync<OrderNote>()).Select(n => n.Note));

        // No existing customer matches, so both orders go to the single customer created with the
        // settings' virtual email address, and that customer holds two role mappings.
        var customer = Assert.Single(await host.AllAsync<Customer>());
        Assert.Equal("store@YourStore.com", customer.Email);
        Assert.All(orders, o => Assert.Equal(customer.Id, o.CustomerId));
        Assert.Equal(2, (await host.AllAsync<CustomerCustomerRoleMapping>()).Count);
        Assert.All(orders, o => Assert.Equal(o.BillingAddressId, o.ShippingAddressId));

        // tax in the item price, or added to it when the marketplace collects it
        var items = (await host.AllAsync<OrderItem>()).Where(i => i.OrderId == orders[0].Id);
        // The first item has 2.00 tax inside its 25.98, which leaves 23.98 excluding tax. The
        // second item's 1.00 is collected by the marketplace, so it is added to 14.99, giving
        // 15.99 including tax.
        Assert.Equal(new[] { (1, 2, 25.98m, 23.98m), (2, 1, 15.99m, 14.99m) }, items.Select(i => (i.ProductId, i.Quantity, i.PriceInclTax, i.PriceExclTax)));
        var products = await host.AllAsync<Product>();
        // The stock of 10 drops by the 2 units sold in A-1.
        Assert.Equal(8, products[0].StockQuantity);
        // The unknown SKUs from both orders become new, unpublished products in the order they
        // appear.
        Assert.Equal(new[] { ("SKU-NEW", false), ("SKU-3", false) }, products.Skip(1).Select(p => (p.Sku, p.Published)));

        // The showDebugInfo setting made above causes the sync to write debug.log in the plugin's
        // folder under AppData.
        Assert.Contains("Processing order ID: A-1", File.ReadAllText(Path.Combine(host.AppData, "MelveVo.AmazonConnector", "debug.log")));
    }

    [Fact]
    public async Task A_second_sync_imports_nothing_twice_and_takes_over_a_changed_status()
    {
        using var host = new PluginHost();
        await host.ImportOrderAsync();

        // ImportOrderAsync has already imported A-1 once; this run sees A-1 again, now Shipped.
        host.AmazonData(new[] { AmazonOrder("A-1", "Shipped") }, new() { ["A-1"] = new[] { AmazonItem("SKU-1", "B01", 1, "10.00") } });
        await host.RunTaskAsync<AmazonConnectorTask>();

        // Still one order, one note and one item: A-1 is recognised as already imported, and only
        // its shipping status changes.
        var order = Assert.Single(await host.AllAsync<Order>());
        Assert.Equal((OrderStatus.Processing, PaymentStatus.Paid, ShippingStatus.Shipped), (order.OrderStatus, order.PaymentStatus, order.ShippingStatus));
        Assert.Single(await host.AllAsync<OrderNote>());
        Assert.Single(await host.AllAsync<OrderItem>());
    }

    [Theory]
    [InlineData(ProductKey.Id, "1", true)]
    [InlineData(ProductKey.Sku, "SKU-1", true)]
    [InlineData(ProductKey.ManufacturerPartNumber, "MPN-1", true)]
    [InlineData(ProductKey.Gtin, "GTIN-1", true)]
    [InlineData(ProductKey.ASIN, "SKU-1", true)]
    [InlineData(ProductKey.Id, "SKU-1", false)]
    public async Task The_product_key_setting_chooses_what_the_Amazon_SKU_matches(ProductKey key, string sellerSku, bool matches)
    {
        using var host = new PluginHost();
        await host.InsertAsync(Mug());
        // The ASIN case needs a stored AmazonASIN row linking product 1 to the item's ASIN, B0MUG.
        if (key == ProductKey.ASIN)
            await host.InsertAsync(new AmazonASIN { ProductId = 1, ASIN = "B0MUG" });
        // With NewProduct set to None, an unmatched item creates no product, so a failed match
        // leaves the order without items. That happens in the last data row, where SKU-1 is not an
        // id.
        await host.SettingsAsync(s => { s.ProductKey = key; s.NewProduct = NewProductAdjustment.None; });
        host.AmazonData(new[] { AmazonOrder("A-1", "Unshipped") }, new() { ["A-1"] = new[] { AmazonItem(sellerSku, "B0MUG", 1, "10.00") } });

        await host.RunTaskAsync<AmazonConnectorTask>();

        Assert.Single(await host.AllAsync<Order>());
        Assert.Equal(matches ? new[] { 1 } : Array.Empty<int>(), (await host.AllAsync<OrderItem>()).Select(i => i.ProductId));
    }

    [Fact]
    public async Task Unknown_items_get_no_product_or_one_virtual_product_as_set()
    {
        // The same two unknown items are used in both hosts below.
        var unknownItems = new Dictionary<string, object[]> { ["A-1"] = new[] { AmazonItem("X-1", "B0X1", 1, "5.00"), AmazonItem("X-2", "B0X2", 1, "7.00") } };
        using (var host = new PluginHost())
        {
            await host.SettingsAsync(s => s.NewProduct = NewProductAdjustment.None);
            host.AmazonData(new[] { AmazonOrder("A-1", "Unshipped") }, unknownItems);
            await host.RunTaskAsync<AmazonConnectorTask>();
            Assert.Single(await host.AllAsync<Order>());
            Assert.Empty(await host.AllAsync<OrderItem>());
            Assert.Empty(await host.AllAsync<Product>());
        }

        using (var host = new PluginHost())
        {
            await host.SettingsAsync(s => s.NewProduct = NewProductAdjustment.UseOneVirtualProduct);
            host.AmazonData(new[] { AmazonOrder("A-1", "Unshipped") }, unknownItems);
            await host.RunTaskAsync<AmazonConnectorTask>();
            var product = Assert.Single(await host.AllAsync<Product>());
            // Both unknown items point to one unpublished product priced 0.
            Assert.Equal(("One virtual product", 0m, false), (product.Name, product.Price, product.Published));
            Assert.All(await host.AllAsync<OrderItem>(), i => Assert.Equal(product.Id, i.ProductId));
        }
    }

    [Fact]
    public async Task A_known_buyer_gets_the_order_unless_one_customer_takes_all_orders()
    {
        using var host = new PluginHost();
        await host.InsertAsync(new Customer { Email = "jane@example.com", Active = true });

        await host.ImportOrderAsync();
        // The first import gives the order to customer 1, the customer inserted just above.
        Assert.Equal(1, (await host.AllAsync<Order>()).Single().CustomerId);

        await host.SettingsAsync(s => s.UseOneCustomerForAllOrders = true);
        // The clear password format keeps the stored password readable, so its length can be
        // checked below.
        await host.InScopeAsync(scope => scope.GetRequiredService<ISettingService>().SaveSettingAsync(new CustomerSettings { DefaultPasswordFormat = PasswordFormat.Clear }));
        host.AmazonData(new[] { AmazonOrder("A-2", "Unshipped") }, new() { ["A-2"] = new[] { AmazonItem("SKU-1", "B01", 1, "10.00") } });
        await host.RunTaskAsync<AmazonConnectorTask>();
        var virtualCustomer = (await host.AllAsync<Customer>()).Single(c => c.Email == "store@YourStore.com");
        // Once one customer takes all orders, the next order goes to the customer with the virtual
        // email address, which is created with a password of at least 16 characters.
        Assert.Equal(virtualCustomer.Id, (await host.AllAsync<Order>()).Last().CustomerId);
        Assert.True(Assert.Single(await host.AllAsync<CustomerPassword>()).Password.Length >= 16);
    }

    [Theory]
    [InlineData(false, "access")]
    [InlineData(true, "")]
    public async Task Nothing_is_imported_when_disabled_or_a_credential_is_empty(bool enabled, string accessKey)
    {
        using var host = new PluginHost();
        // The settings change is applied before the run. Either a disabled plugin or an empty
        // access key leaves no orders.
        await host.ImportOrderAsync(s => (s.Enabled, s.AccessKey) = (enabled, accessKey));
        Assert.Empty(await host.AllAsync<Order>());
    }
}
