using System.Net.Http.Json;
using System.Text.Json;
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using Nop.Core.Domain.Catalog;
using Xunit;

namespace MelveVo.Plugin.Misc.AmazonConnector.Tests;

public class AsinTests
{
    [Fact]
    public async Task The_product_page_widget_shows_and_the_controller_saves_replaces_refuses_and_deletes_the_ASIN()
    {
        using var host = new PluginHost();
        await host.InsertAsync(new Product { Name = "Coffee mug", Sku = "SKU-1" });
        var client = host.CreateClient();

        async Task<JsonElement> PostAsync(string action, string asin = null) => await (await client.PostAsync($"/Admin/AmazonSettings/{action}",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["productId"] = "1", ["asin"] = asin }))).Content.ReadFromJsonAsync<JsonElement>();

        Assert.Contains("Current ASIN: (none)", await client.GetStringAsync("/Admin/Product/1"));
        Assert.True((await PostAsync("EditASIN", "B0FIRST")).GetProperty("success").GetBoolean());
        Assert.Contains("Current ASIN: B0FIRST", await client.GetStringAsync("/Admin/Product/1"));

        await PostAsync("EditASIN", "B0SECOND");
        Assert.Equal("B0SECOND", Assert.Single(await host.AllAsync<AmazonASIN>()).ASIN);

        var refused = await PostAsync("EditASIN", " ");
        Assert.Equal((false, "ASIN can't be null! Please enter ASIN"), (refused.GetProperty("success").GetBoolean(), refused.GetProperty("respons").GetString()));

        Assert.True((await PostAsync("DeleteASIN")).GetProperty("success").GetBoolean());
        Assert.Empty(await host.AllAsync<AmazonASIN>());
    }
}
