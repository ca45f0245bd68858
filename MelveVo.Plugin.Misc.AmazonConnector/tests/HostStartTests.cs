/*
 * Checks what starting a PluginHost does. The plugin's service registrations take effect. A first
 * start installs three schedule tasks, default settings and four tables. A restart with a lower
 * recorded version runs the update, and the host's endpoint then uninstalls everything. Tables
 * opens the nop.db SQLite file in the host's data folder directly and lists the tables whose names
 * begin with MelveVo.
 */
using System.Net.Http.Json;
using System.Text.Json;
using MelveVo.Plugin.Misc.AmazonConnector.Services;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Services.Configuration;
using Xunit;

namespace MelveVo.Plugin.Misc.AmazonConnector.Tests;

public class HostStartTests
{
    private static List<string> Tables(PluginHost host)
    {
        using var connection = new SqliteConnection($"Data Source={Path.Combine(host.AppData, "nop.db")}");
        connection.Open();
        // SQLite's LIKE ignores case for ASCII letters, so lowercase table names would be listed
        // too.
        using var command = new SqliteCommand("select name from sqlite_master where type = 'table' and name like 'MelveVo%'", connection);
        using var reader = command.ExecuteReader();
        var tables = new List<string>();
        while (reader.Read())
            tables.Add(reader.GetString(0));
        return tables;
    }

    [Fact]
    public async Task The_host_joins_the_plugins_startup_and_services()
    {
        using var host = new PluginHost();
        await host.InScopeAsync(scope =>
        {
            Assert.IsType<AmazonProcessingService>(scope.GetRequiredService<IAmazonProcessingService>());
            Assert.IsType<AmazonConnectorService>(scope.GetRequiredService<IAmazonConnectorService>());
            return Task.CompletedTask;
        });
    }

    [Fact]
    public async Task First_start_installs_tasks_settings_and_tables()
    {
        using var host = new PluginHost();
        var tasks = await host.AllAsync<ScheduleTask>();
        // Assert.Equal compares the names position by position, so the install order of the tasks
        // matters as well.
        Assert.Equal(new[] { "Amazon Sync", "Amazon PII Cleanup", "Amazon Price and Quantity Upload" }, tasks.Select(t => t.Name));
        var settings = await host.InScopeAsync(scope => scope.GetRequiredService<ISettingService>().LoadSettingAsync<AmazonSettings>());
        // A fresh install records settings version 303 and creates new products for unknown items.
        Assert.Equal(("store@YourStore.com", 303, NewProductAdjustment.CreateNew), (settings.VirtualEmailAddress, settings.Version, settings.NewProduct));
        Assert.Equal(4, Tables(host).Count);
    }

    [Fact]
    public async Task A_lower_recorded_version_runs_the_update_and_uninstall_removes_everything()
    {
        // appData outlives the first host, so the second host starts on the same database and
        // plugins.json.
        string appData;
        using (var host = new PluginHost())
        {
            appData = host.AppData;
            // Version 302 in the settings, a dropped PII table and 3.02 in plugins.json together
            // make the restart look like an upgrade from 3.02.
            await host.SettingsAsync(s => s.Version = 302);
            using (var connection = new SqliteConnection($"Data Source={Path.Combine(appData, "nop.db")}"))
            {
                connection.Open();
                new SqliteCommand("drop table MelveVo_AmazonConnector_PII", connection).ExecuteNonQuery();
            }
            // Clears pooled SQLite connections so none of this test's connections stays open on
            // the database file when the host is disposed and restarted.
            SqliteConnection.ClearAllPools();
            File.WriteAllText(Path.Combine(appData, "plugins.json"), "{\"Misc.MelveVo.AmazonConnector\": \"3.02\"}");
        }

        using (var restarted = new PluginHost(appData))
        {
            // Reading Services starts the host, which runs the update before the tables are
            // listed.
            _ = restarted.Services;
            Assert.Contains("MelveVo_AmazonConnector_PII", Tables(restarted));
            var settings = await restarted.InScopeAsync(scope => scope.GetRequiredService<ISettingService>().LoadSettingAsync<AmazonSettings>());
            Assert.Equal(303, settings.Version);
            // After the update, plugins.json records 3.03.
            Assert.Contains("3.03", File.ReadAllText(Path.Combine(appData, "plugins.json")));

            var response = await restarted.CreateClient().PostAsync("/Admin/Plugin/Misc.MelveVo.AmazonConnector/Uninstall", null);
            response.EnsureSuccessStatusCode();
            Assert.Empty(await restarted.AllAsync<ScheduleTask>());
            Assert.Empty(Tables(restarted));
            // Setting names are checked in lowercase, and none may start with amazonsettings.
            Assert.DoesNotContain(await restarted.AllAsync<Nop.Core.Domain.Configuration.Setting>(), s => s.Name.StartsWith("amazonsettings."));
            Assert.DoesNotContain("AmazonConnector", File.ReadAllText(Path.Combine(appData, "plugins.json")));
        }
    }
}
