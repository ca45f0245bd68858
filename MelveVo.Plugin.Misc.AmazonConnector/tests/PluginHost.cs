/*
 * Hosts the plugin's web application for tests on a temporary App_Data folder with an spapi
 * subfolder, whose path is published in the AMAZON_SPAPI_FOLDER environment variable. Tests write
 * Amazon orders and items as JSON files into that folder and seed the shared settings with fixed
 * credentials. They then run a schedule task through the host's runner inside a service scope and
 * read results back from repositories or as feed files. The variable is process-wide, so two hosts
 * running at once would share whichever folder was set last; the assembly attribute runs tests one
 * at a time.
 */
using System.Text.Json;
using MelveVo.Plugin.Misc.AmazonConnector;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.ScheduleTasks;
using Nop.Web.Framework.Infrastructure;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MelveVo.Plugin.Misc.AmazonConnector.Tests;

/// <summary>
/// The example host (stand-in nopCommerce host with the plugin) on a fresh App_Data folder, with the stand-in Amazon API folder beside it.
/// Schedule tasks run only when a test runs them.
/// </summary>
public sealed class PluginHost : WebApplicationFactory<Program>
{
    public PluginHost(string appData = null)
    {
        // With no path given, each host gets a new temp folder prefixed "amazon-connector-";
        // passing an existing path lets a second host reuse the same data.
        AppData = appData ?? Directory.CreateTempSubdirectory("amazon-connector-").FullName;
        ApiFolder = Directory.CreateDirectory(Path.Combine(AppData, "spapi")).FullName;
        // Set in the constructor, before the host is built, so the variable already holds this
        // host's folder when the application starts.
        Environment.SetEnvironmentVariable("AMAZON_SPAPI_FOLDER", ApiFolder);
    }

    public string AppData { get; }
    public string ApiFolder { get; }

    /// <summary>Replaces some of the host's services, registered after the host's own.</summary>
    public Action<IServiceCollection> TestServices { get; init; }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("AppData", AppData);
        // The host starts no schedule tasks of its own, so a task runs only when RunTaskAsync runs
        // it.
        builder.UseSetting("RunScheduleTasks", "false");
        // ConfigureTestServices registers after the application's services, so these registrations
        // replace theirs.
        if (TestServices != null)
            builder.ConfigureTestServices(TestServices);
    }

    public async Task<T> InScopeAsync<T>(Func<IServiceProvider, Task<T>> work)
    {
        T result = default;
        // RunInScopeAsync takes a delegate that returns a plain Task, so the value is passed out
        // through the captured local.
        await NopHost.RunInScopeAsync(Services, async scope => result = await work(scope));
        return result;
    }

    public Task InScopeAsync(Func<IServiceProvider, Task> work) => NopHost.RunInScopeAsync(Services, work);

    public Task<List<T>> AllAsync<T>() where T : BaseEntity =>
        InScopeAsync(scope => scope.GetRequiredService<IRepository<T>>().Table.ToListAsync());

    public Task InsertAsync<T>(T entity) where T : BaseEntity =>
        InScopeAsync(scope => scope.GetRequiredService<IRepository<T>>().InsertAsync(entity));

    /// <summary>Changes the shared (all stores) settings; valid credentials unless the change removes them.</summary>
    public Task SettingsAsync(Action<AmazonSettings> change) => InScopeAsync(async scope =>
    {
        var settingService = scope.GetRequiredService<ISettingService>();
        // The credentials below are written before change runs, so a change can still clear or
        // alter them.
        var settings = await settingService.LoadSettingAsync<AmazonSettings>();
        (settings.AccessKey, settings.SecretKey, settings.RoleArn, settings.ClientId, settings.ClientSecret, settings.RefreshToken) =
            ("access", "secret", "arn:role", "client", "client-secret", "refresh");
        settings.LastUpdated = DateTime.UtcNow.AddDays(-1);
        change(settings);
        await settingService.SaveSettingAsync(settings);
    });

    /// <summary>Runs a schedule task the way the host's runner does, by its registered type name.</summary>
    public Task RunTaskAsync<TTask>() => InScopeAsync(async scope =>
    {
        var task = await scope.GetRequiredService<IScheduleTaskService>().GetTaskByTypeAsync(typeof(TTask).FullName);
        // Runs the stored task record found by its full type name through the same runner the host
        // uses.
        await scope.GetRequiredService<IScheduleTaskRunner>().ExecuteAsync(task, true, true);
    });

    /// <summary>The stand-in Amazon API's data: orders, and items per order id.</summary>
    public void AmazonData(object[] orders, Dictionary<string, object[]> items)
    {
        // Each call overwrites both files, so only the last data set is present.
        File.WriteAllText(Path.Combine(ApiFolder, "orders.json"), JsonSerializer.Serialize(orders));
        File.WriteAllText(Path.Combine(ApiFolder, "order-items.json"), JsonSerializer.Serialize(items));
    }

    /// <summary>
    /// LastUpdateDate is the current UTC time in round-trip "o" format, so each call gives a fresh
    /// timestamp.
    /// </summary>
    public static object AmazonOrder(string id, string status, string total = "10.00", string buyerEmail = "jane@example.com") => new
    {
        AmazonOrderId = id, OrderStatus = status, PurchaseDate = "2026-12-10T09:00:00Z", LastUpdateDate = DateTime.UtcNow.ToString("o"),
        OrderTotal = new { CurrencyCode = "USD", Amount = total }, BuyerInfo = new { BuyerEmail = buyerEmail }, ShipServiceLevel = "Std",
        ShippingAddress = new { Name = "Jane Doe", AddressLine1 = "1 Main St", City = "Seattle", PostalCode = "98101", CountryCode = "US", Phone = "555-1234" }
    };

    /// <summary>
    /// OrderItemId reuses the SKU, and TaxCollection stays null unless taxByMarketplace is true.
    /// </summary>
    public static object AmazonItem(string sku, string asin, int quantity, string price, string tax = "0", bool taxByMarketplace = false) => new
    {
        ASIN = asin, SellerSKU = sku, OrderItemId = sku, Title = "Item " + sku, QuantityOrdered = quantity,
        ItemPrice = new { CurrencyCode = "USD", Amount = price }, ItemTax = new { CurrencyCode = "USD", Amount = tax },
        TaxCollection = taxByMarketplace ? new { Model = "MarketplaceFacilitator" } : null
    };

    /// <summary>Imports one Unshipped order "A-1" with one item of the given product's SKU through the order sync.</summary>
    public async Task<Nop.Core.Domain.Orders.Order> ImportOrderAsync(Action<AmazonSettings> change = null)
    {
        // ProductKey is set to Sku before change runs, so change can override it.
        await SettingsAsync(s => { s.ProductKey = ProductKey.Sku; change?.Invoke(s); });
        AmazonData(new[] { AmazonOrder("A-1", "Unshipped") }, new() { ["A-1"] = new[] { AmazonItem("SKU-1", "B01", 1, "10.00") } });
        await RunTaskAsync<AmazonConnectorTask>();
        // SingleOrDefault gives null when no order was imported and throws when there is more than
        // one.
        return (await AllAsync<Nop.Core.Domain.Orders.Order>()).SingleOrDefault();
    }

    /// <summary>
    /// Reads every file matching feed-*-{feedType}.txt, sorted by file name, and returns their
    /// texts in that order.
    /// </summary>
    public string[] Feeds(string feedType) =>
        Directory.GetFiles(ApiFolder, $"feed-*-{feedType}.txt").Order().Select(File.ReadAllText).ToArray();
}
