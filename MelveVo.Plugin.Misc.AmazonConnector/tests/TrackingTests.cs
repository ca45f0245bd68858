/*
 * Tests how tracking numbers reach Amazon. Shipping an imported order through the admin Ship
 * endpoint queues an AmazonShipment. AmazonConnectorTask then writes the queued shipments into a
 * fulfillment feed, adds an order note and removes from the queue what it sent. The
 * AMAZON_SPAPI_FOLDER environment variable names the folder the feeds go to; one test points it at
 * a folder that does not exist to make the upload fail. Orders created directly need an "Amazon
 * Order ID:" note, which supplies the id written in the feed.
 */
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Services.Orders;
using Xunit;

namespace MelveVo.Plugin.Misc.AmazonConnector.Tests;

public class TrackingTests
{
    private const string FulfillmentFeed = "POST_FLAT_FILE_FULFILLMENT_DATA";

    /// <summary>
    /// Each call makes a new client from the host and posts only the tracking number.
    /// </summary>
    private static Task<HttpResponseMessage> ShipAsync(PluginHost host, int orderId, string trackingNumber) =>
        host.CreateClient().PostAsync($"/Admin/Order/{orderId}/Ship", new FormUrlEncodedContent(new Dictionary<string, string> { ["trackingNumber"] = trackingNumber }));

    [Fact]
    public async Task A_shipped_order_sends_its_tracking_number_with_the_next_sync()
    {
        using var host = new PluginHost();
        var order = await host.ImportOrderAsync(s => s.SendTrackNumber = true);

        (await ShipAsync(host, order.Id, "1Z999")).EnsureSuccessStatusCode();
        Assert.Single(await host.AllAsync<AmazonShipment>());
        await host.RunTaskAsync<AmazonConnectorTask>();

        var feed = Assert.Single(host.Feeds(FulfillmentFeed));
        // The expected ship date is today in UTC, formatted as day, short month name and two-digit
        // year in the current culture.
        var shippedOn = DateTime.UtcNow.ToString("d-MMM-yy", System.Globalization.CultureInfo.CurrentCulture);
        Assert.Equal(new[]
        {
            "order-id\tship-date\tcarrier-code\tcarrier-name\ttracking-number\tship-method",
            $"A-1\t{shippedOn}\tOTHER\tMisc.MelveVo.AmazonConnector\t1Z999\tStd"
        }, feed.TrimEnd().Split(Environment.NewLine));
        Assert.Contains(await host.AllAsync<OrderNote>(), n => n.OrderId == order.Id && n.Note == "Tracking number is sent to Amazon!");
        Assert.Empty(await host.AllAsync<AmazonShipment>());
    }

    [Fact]
    public async Task Only_a_shipment_of_an_order_with_notes_is_queued_and_only_when_tracking_numbers_are_sent()
    {
        using var host = new PluginHost();
        var order = await host.ImportOrderAsync(s => s.SendTrackNumber = false);
        await ShipAsync(host, order.Id, "1Z999");
        // With SendTrackNumber off, shipping must queue nothing.
        Assert.Empty(await host.AllAsync<AmazonShipment>());

        await host.SettingsAsync(s => s.SendTrackNumber = true);
        // This order has no Amazon order note, so even with tracking on, its shipment must not be
        // queued.
        var orderWithoutNotes = new Order { StoreId = 1, OrderGuid = Guid.NewGuid(), CreatedOnUtc = DateTime.UtcNow };
        await host.InsertAsync(orderWithoutNotes);
        await ShipAsync(host, orderWithoutNotes.Id, "1Z998");
        Assert.Empty(await host.AllAsync<AmazonShipment>());
    }

    [Fact]
    public async Task The_file_names_the_carrier_skips_untracked_shipments_and_a_refused_upload_keeps_the_queue()
    {
        using var host = new PluginHost();
        var order = await host.ImportOrderAsync(s => s.SendTrackNumber = true);
        order.ShippingRateComputationMethodSystemName = "Shipping.UPS";
        await host.InScopeAsync(scope => scope.GetRequiredService<IOrderService>().UpdateOrderAsync(order));
        // This shipment has no tracking number and is queued by hand, next to the tracked one
        // queued by ShipAsync.
        var untracked = new Shipment { OrderId = order.Id, CreatedOnUtc = DateTime.UtcNow };
        await host.InsertAsync(untracked);
        await host.InsertAsync(new AmazonShipment { ShipmentId = untracked.Id });
        await ShipAsync(host, order.Id, "1Z999");

        // The variable is process-wide. It is set back to host.ApiFolder before the second run,
        // which needs the real folder.
        Environment.SetEnvironmentVariable("AMAZON_SPAPI_FOLDER", Path.Combine(host.AppData, "missing"));
        await host.RunTaskAsync<AmazonConnectorTask>();
        // The refused upload must leave both queue rows in place.
        Assert.Equal(2, (await host.AllAsync<AmazonShipment>()).Count);

        Environment.SetEnvironmentVariable("AMAZON_SPAPI_FOLDER", host.ApiFolder);
        await host.RunTaskAsync<AmazonConnectorTask>();
        var rows = Assert.Single(host.Feeds(FulfillmentFeed)).TrimEnd().Split(Environment.NewLine);
        // Only the tracked shipment gets a data row. The third column holds the carrier for
        // Shipping.UPS as "United Parcel Service".
        Assert.Equal("United Parcel Service", Assert.Single(rows.Skip(1)).Split('\t')[2]);
        // The untracked shipment stays queued after a successful run.
        Assert.Equal(untracked.Id, Assert.Single(await host.AllAsync<AmazonShipment>()).ShipmentId);
    }

    [Fact]
    public async Task Each_store_sends_the_tracking_numbers_of_its_own_orders()
    {
        using var host = new PluginHost();
        var order = await host.ImportOrderAsync(s => s.SendTrackNumber = true);
        await host.InsertAsync(new Store { Name = "Second store" });
        // StoreId 2 expects the store inserted above to receive id 2, after the host's own store
        // 1.
        var secondStoreOrder = new Order { StoreId = 2, OrderGuid = Guid.NewGuid(), CreatedOnUtc = DateTime.UtcNow, ShippingRateComputationMethodSystemName = "Shipping.UPS" };
        await host.InsertAsync(secondStoreOrder);
        await host.InsertAsync(new OrderNote { OrderId = secondStoreOrder.Id, Note = "Amazon Order ID: B-1", CreatedOnUtc = DateTime.UtcNow });
        await ShipAsync(host, order.Id, "1Z999");
        await ShipAsync(host, secondStoreOrder.Id, "1Z998");

        await host.RunTaskAsync<AmazonConnectorTask>();

        // One feed is expected per store, A-1 before B-1. The first data line of each feed must
        // carry that store's own order id.
        Assert.Equal(new[] { "A-1", "B-1" }, host.Feeds(FulfillmentFeed).Select(feed => feed.Split(Environment.NewLine)[1].Split('\t')[0]));
        Assert.Empty(await host.AllAsync<AmazonShipment>());
    }
}
