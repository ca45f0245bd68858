/*
 * Drives the AmazonSettings ASIN actions over HTTP against a PluginHost, and checks both the
 * stored AmazonASIN rows and the product page's widget output. The first test takes one product
 * from no ASIN through saving one, replacing it, having a blank value refused, and deleting it.
 * The second swaps in a permission service that refuses everything, then checks that both actions
 * answer 403 and the stored row stays.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Services.Security;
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

        // Posts productId 1 and the given asin as form fields and parses the JSON reply, so every
        // step here works on the mug inserted above.
        async Task<JsonElement> PostAsync(string action, string asin = null) => await (await client.PostAsync($"/Admin/AmazonSettings/{action}",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["productId"] = "1", ["asin"] = asin }))).Content.ReadFromJsonAsync<JsonElement>();

        Assert.Contains("Current ASIN: (none)", await client.GetStringAsync("/Admin/Product/1"));
        Assert.True((await PostAsync("EditASIN", "B0FIRST")).GetProperty("success").GetBoolean());
        Assert.Contains("Current ASIN: B0FIRST", await client.GetStringAsync("/Admin/Product/1"));

        await PostAsync("EditASIN", "B0SECOND");
        // A second save replaces the row rather than adding one, so exactly one row holds the new
        // ASIN.
        Assert.Equal("B0SECOND", Assert.Single(await host.AllAsync<AmazonASIN>()).ASIN);

        // A single space counts as no ASIN: success is false and the message comes under the
        // property respons.
        var refused = await PostAsync("EditASIN", " ");
        Assert.Equal((false, "ASIN can't be null! Please enter ASIN"), (refused.GetProperty("success").GetBoolean(), refused.GetProperty("respons").GetString()));

        Assert.True((await PostAsync("DeleteASIN")).GetProperty("success").GetBoolean());
        Assert.Empty(await host.AllAsync<AmazonASIN>());
    }

    /// <summary>
    /// Refuses every permission name, so any permission check the controller makes fails.
    /// </summary>
    private class NoPermissions : IPermissionService
    {
        public Task<bool> AuthorizeAsync(string permissionSystemName) => Task.FromResult(false);
    }

    [Fact]
    public async Task Without_the_settings_permission_the_ASIN_is_neither_changed_nor_deleted()
    {
        using var host = new PluginHost { TestServices = services => services.AddScoped<IPermissionService, NoPermissions>() };
        await host.InsertAsync(new AmazonASIN { ProductId = 1, ASIN = "B0KEEP" });
        var client = host.CreateClient();

        foreach (var action in new[] { "EditASIN", "DeleteASIN" })
        {
            var response = await client.PostAsync($"/Admin/AmazonSettings/{action}",
                new FormUrlEncodedContent(new Dictionary<string, string> { ["productId"] = "1", ["asin"] = "B0OTHER" }));
            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        }
        // The row inserted directly survives both requests with its ASIN unchanged.
        Assert.Equal("B0KEEP", Assert.Single(await host.AllAsync<AmazonASIN>()).ASIN);
    }
}
