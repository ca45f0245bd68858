/*
 * Drives the plugin's admin settings controller over HTTP. The first test posts the Configure form
 * once for the shared scope (store 0) and once for store 1. It then loads AmazonSettings for each
 * store through ISettingService and checks what the page renders back. The second test starts both
 * tasks through ManualRunTask and then reads and clears the debug log.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Configuration;
using Xunit;

namespace MelveVo.Plugin.Misc.AmazonConnector.Tests;

public class SettingsPageTests
{
    private const string Configure = "/Admin/AmazonSettings/Configure";

    /// <summary>
    /// The fields the page needs are always sent first, and the test's own fields are appended
    /// after them.
    /// </summary>
    private static FormUrlEncodedContent Form(params (string, string)[] fields) => new(
        new[] { ("Enabled", "true"), ("MarketPlaceIds", "ATVPDKIKX0DER"), ("ProductKey", "Sku"), ("NewProduct", "CreateNew"), ("LastUpdated", "2026-12-01T00:00") }
            .Concat(fields).Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)));

    private static async Task<AmazonSettings> SettingsAsync(PluginHost host, int storeId) =>
        await host.InScopeAsync(scope => scope.GetRequiredService<ISettingService>().LoadSettingAsync<AmazonSettings>(storeId));

    [Fact]
    public async Task The_page_saves_shared_and_store_values_and_defaults_an_empty_email()
    {
        using var host = new PluginHost();
        var client = host.CreateClient();

        // An empty VirtualEmailAddress is expected to be saved as "amznUS-888". The saved page
        // must also show the "not registered" notice.
        var page = await (await client.PostAsync(Configure, Form(("PriceMarkup", "5"), ("VirtualEmailAddress", "")))).Content.ReadAsStringAsync();
        Assert.Contains("The plugin settings have been saved.", page);
        Assert.Contains("not registered", page);
        // The store scope is sent in both the query and the form. The _OverrideForStore flag
        // stores PriceMarkup 10 for store 1 only, so store 0 keeps 5.
        await client.PostAsync(Configure + "?storeScope=1", Form(("storeScope", "1"), ("PriceMarkup", "10"), ("PriceMarkup_OverrideForStore", "true")));

        Assert.Equal((5, "amznUS-888"), ((await SettingsAsync(host, 0)).PriceMarkup, (await SettingsAsync(host, 0)).VirtualEmailAddress));
        Assert.Equal(10, (await SettingsAsync(host, 1)).PriceMarkup);
        Assert.Contains("id=\"PriceMarkup_OverrideForStore\" name=\"PriceMarkup_OverrideForStore\" value=\"true\"", await client.GetStringAsync(Configure + "?storeScope=1"));
        Assert.Contains("value=\"amznUS-888\"", await client.GetStringAsync(Configure));
    }

    [Fact]
    public async Task Run_now_runs_both_tasks_and_the_debug_log_downloads_and_clears()
    {
        using var host = new PluginHost();
        // Debug info is turned on so that the task runs write to the log that GetLogFile returns.
        await host.SettingsAsync(s => s.showDebugInfo = true);
        var client = host.CreateClient();

        // Task id 1 runs first, then task id 0. Each answer must be JSON with success set to true.
        foreach (var taskid in new[] { 1, 0 })
        {
            var answer = await (await client.PostAsync($"/Admin/AmazonSettings/ManualRunTask?taskid={taskid}", null)).Content.ReadFromJsonAsync<JsonElement>();
            Assert.True(answer.GetProperty("success").GetBoolean());
        }
        Assert.Contains("Process stock Store_Your store name", await client.GetStringAsync("/Admin/AmazonSettings/GetLogFile"));

        await client.GetAsync("/Admin/AmazonSettings/ClearLogFile");
        // After ClearLogFile, the log must read back as an empty string.
        Assert.Equal("", await client.GetStringAsync("/Admin/AmazonSettings/GetLogFile"));
    }
}
