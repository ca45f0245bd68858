/*
 * Tests the sync of prices and stock to Amazon. A product edit posted to the admin product page,
 * or an AmazonPriceQuantity row inserted directly, puts the product in a queue.
 * AmazonPriceQuantityTask turns that queue into one listings feed and empties it. The settings
 * choose the product key, which columns are filled and the markup, and the expected rows show the
 * result as key, price and stock separated by tabs.
 */
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using Nop.Core.Domain.Catalog;
using Xunit;

namespace MelveVo.Plugin.Misc.AmazonConnector.Tests;

public class PriceQuantityTests
{
    private const string ListingsFeed = "POST_FLAT_FILE_LISTINGS_DATA";

    private static async Task<int> AddProductAsync(PluginHost host, string sku, decimal price, int stock)
    {
        var product = new Product { Name = sku, Sku = sku, Price = price, StockQuantity = stock, ManageInventoryMethod = ManageInventoryMethod.ManageStock };
        await host.InsertAsync(product);
        return product.Id;
    }

    /// <summary>
    /// Assert.Single fails unless exactly one listings feed was written. Skip(3) drops the first
    /// three lines, leaving one line per product.
    /// </summary>
    private static string[] Rows(PluginHost host) => Assert.Single(host.Feeds(ListingsFeed)).TrimEnd('\r', '\n').Split(Environment.NewLine).Skip(3).ToArray();

    [Fact]
    public async Task Changed_products_are_queued_and_uploaded_with_marked_up_prices_and_stock()
    {
        using var host = new PluginHost();
        // The markup is applied as a percentage. 12.99 * 1.10 = 14.289 is expected as 14.29, and
        // 20 * 1.10 is expected as "22.0".
        await host.SettingsAsync(s => (s.ProductKey, s.UploadPrice, s.UploadStockQuantity, s.PriceMarkup) = (ProductKey.Sku, true, true, 10));
        var client = host.CreateClient();
        foreach (var (sku, price, stock) in new[] { ("SKU-1", "12.99", "8"), ("SKU-2", "20", "3") })
        {
            // The product is created with price 1 and stock 1, so the values in the feed can only
            // come from the posted form.
            var id = await AddProductAsync(host, sku, 1, 1);
            await client.PostAsync($"/Admin/Product/{id}", new FormUrlEncodedContent(new Dictionary<string, string> { ["price"] = price, ["stockQuantity"] = stock }));
        }
        Assert.Equal(2, (await host.AllAsync<AmazonPriceQuantity>()).Count);

        await host.RunTaskAsync<AmazonPriceQuantityTask>();

        Assert.Equal(new[] { "SKU-1\t14.29\t8", "SKU-2\t22.0\t3" }, Rows(host));
        Assert.Empty(await host.AllAsync<AmazonPriceQuantity>());
    }

    [Fact]
    public async Task The_ASIN_key_skips_products_without_an_ASIN_and_an_unchecked_upload_leaves_its_column_empty()
    {
        using var host = new PluginHost();
        // 9.99 * 1.15 = 11.4885 is expected as 11.49. With stock upload off, the last column of
        // the row stays empty.
        await host.SettingsAsync(s => (s.ProductKey, s.UploadPrice, s.UploadStockQuantity, s.PriceMarkup) = (ProductKey.ASIN, true, false, 15));
        var withAsin = await AddProductAsync(host, "SKU-1", 9.99m, 4);
        var withoutAsin = await AddProductAsync(host, "SKU-2", 5m, 4);
        await host.InsertAsync(new AmazonASIN { ProductId = withAsin, ASIN = "B0ASIN" });
        await host.InsertAsync(new AmazonPriceQuantity { ProductId = withAsin });
        // This product has no AmazonASIN row, so with the ASIN key it is expected to produce no
        // line at all.
        await host.InsertAsync(new AmazonPriceQuantity { ProductId = withoutAsin });

        await host.RunTaskAsync<AmazonPriceQuantityTask>();

        Assert.Equal(new[] { "B0ASIN\t11.49\t" }, Rows(host));
    }

    [Fact]
    public async Task Nothing_is_uploaded_with_both_uploads_off_or_for_a_deleted_product()
    {
        using var host = new PluginHost();
        await host.SettingsAsync(s => (s.UploadPrice, s.UploadStockQuantity) = (false, false));
        await host.InsertAsync(new AmazonPriceQuantity { ProductId = await AddProductAsync(host, "SKU-1", 1, 1) });
        // With both uploads off, this run must write no feed.
        await host.RunTaskAsync<AmazonPriceQuantityTask>();

        await host.SettingsAsync(s => (s.UploadPrice, s.UploadStockQuantity) = (true, true));
        // No product has id 99. The queued row must still be consumed, and no feed written.
        await host.InsertAsync(new AmazonPriceQuantity { ProductId = 99 });
        await host.RunTaskAsync<AmazonPriceQuantityTask>();

        Assert.Empty(host.Feeds(ListingsFeed));
        Assert.Empty(await host.AllAsync<AmazonPriceQuantity>());
    }
}
