// Stand-in for the nopCommerce host: its start. Registers the host's services and the plugins' startups, consumers,
// settings and mapper profiles; creates the host's tables and data; installs, updates and uninstalls plugins; runs schedule tasks.
using System.Reflection;
using AutoMapper;
using LinqToDB;
using LinqToDB.Data;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.Mapper;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Stores;

namespace Nop.Web.Framework.Infrastructure
{
    public static class NopHost
    {
        /// <summary>Registers the host and the given plugin assemblies. The database is an SQLite file under appData.</summary>
        public static void AddNopHost(this IServiceCollection services, IConfiguration configuration, string appData, params Assembly[] plugins)
        {
            Directory.CreateDirectory(appData);
            services.AddHttpContextAccessor();
            services.AddSingleton(new NopDataSettings($"Data Source={Path.Combine(appData, "nop.db")}", plugins));
            services.AddSingleton(new PluginsInfo(Path.Combine(appData, "plugins.json")));
            services.AddSingleton<INopFileProvider>(new NopFileProvider(appData));
            services.AddSingleton<IMigrationManager, MigrationManager>();
            services.AddSingleton<IStaticCacheManager, PassThroughCacheManager>();
            services.AddSingleton<IEncryptionService>(new EncryptionService(configuration["EncryptionKey"] ?? appData));
            services.AddScoped(typeof(IRepository<>), typeof(EntityRepository<>));
            services.AddScoped<IEventPublisher, EventPublisher>();
            services.AddScoped<ISettingService, SettingService>();
            services.AddScoped<IProductService, ProductService>();
            services.AddScoped<IProductAttributeService, ProductAttributeService>();
            services.AddScoped<IProductAttributeFormatter, ProductAttributeFormatter>();
            services.AddScoped<IAddressService, AddressService>();
            services.AddScoped<IGenericAttributeService, GenericAttributeService>();
            services.AddScoped<ICountryService, CountryService>();
            services.AddScoped<IStateProvinceService, StateProvinceService>();
            services.AddScoped<ICurrencyService, CurrencyService>();
            services.AddScoped<ILanguageService, LanguageService>();
            services.AddScoped<ILocalizationService, LocalizationService>();
            services.AddScoped<ILogger, DefaultLogger>();
            services.AddScoped<IOrderService, OrderService>();
            services.AddScoped<ICustomNumberFormatter, CustomNumberFormatter>();
            services.AddScoped<IShipmentService, ShipmentService>();
            services.AddScoped<IStoreService, StoreService>();
            services.AddScoped<IPermissionService, PermissionService>();
            services.AddScoped<ICustomerService, CustomerService>();
            services.AddScoped<IPluginService, PluginService>();
            services.AddScoped<IScheduleTaskService, ScheduleTaskService>();
            services.AddScoped<IScheduleTaskRunner, ScheduleTaskRunner>();
            services.AddScoped<INotificationService, NotificationService>();
            services.AddScoped<IStoreContext, WebStoreContext>();
            services.AddScoped<IWebHelper, WebHelper>();

            var types = plugins.Prepend(typeof(NopHost).Assembly).SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract).ToList();
            // Each settings class is loaded here for the shared store 0, whereas nopCommerce loads
            // it for the current store, so a store's own values never reach settings injected this
            // way.
            foreach (var type in types.Where(t => typeof(ISettings).IsAssignableFrom(t)))
                services.AddScoped(type, sp => sp.GetRequiredService<ISettingService>().LoadSettingAsync(type).GetAwaiter().GetResult());
            foreach (var type in types.Where(t => t.Assembly != typeof(NopHost).Assembly))
                foreach (var consumer in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
                    services.AddScoped(consumer, type);
            foreach (var plugin in plugins)
                services.AddSingleton(PluginDescriptor.Load(plugin));
            foreach (var startup in types.Where(t => typeof(INopStartup).IsAssignableFrom(t))
                         .Select(t => (INopStartup)Activator.CreateInstance(t)).OrderBy(s => s.Order))
                startup.ConfigureServices(services, configuration);

            var profiles = types.Where(t => typeof(Profile).IsAssignableFrom(t) && typeof(IOrderedMapperProfile).IsAssignableFrom(t))
                .Select(t => (Profile)Activator.CreateInstance(t)).OrderBy(p => ((IOrderedMapperProfile)p).Order).ToList();
            AutoMapperConfiguration.Init(new MapperConfiguration(cfg => cfg.AddProfiles(profiles)));

            var mvc = services.AddControllersWithViews();
            foreach (var plugin in plugins)
                mvc.AddApplicationPart(plugin);
            // a plugin names its views by file name: they lie in its Views folder
            services.Configure<RazorViewEngineOptions>(options =>
            {
                options.ViewLocationFormats.Add("/Views/{0}.cshtml");
                options.AreaViewLocationFormats.Add("/Views/{0}.cshtml");
            });
        }

        /// <summary>Makes the host's tables and data on the first start, then installs or updates the plugins.</summary>
        public static async Task StartNopHostAsync(this IServiceProvider services)
        {
            EngineContext.Current.ServiceProvider = services;
            var dataSettings = services.GetRequiredService<NopDataSettings>();
            using (var db = new DataConnection(dataSettings.Options))
            {
                var create = typeof(NopHost).GetMethod(nameof(CreateTable), BindingFlags.NonPublic | BindingFlags.Static);
                foreach (var type in dataSettings.EntityTypes.Where(t => t.Assembly == typeof(NopHost).Assembly))
                    create.MakeGenericMethod(type).Invoke(null, new object[] { db });
            }
            await RunInScopeAsync(services, async scope =>
            {
                if (await scope.GetRequiredService<IRepository<Store>>().Table.FirstOrDefaultAsync() == null)
                    await SeedAsync(scope);
            });
            foreach (var descriptor in services.GetServices<PluginDescriptor>())
                await InstallOrUpdatePluginAsync(services, descriptor);
        }

        private static void CreateTable<T>(DataConnection db) => db.CreateTable<T>(tableOptions: TableOptions.CheckExistence);

        /// <summary>Runs work in a new service scope that EngineContext resolves from, as a request or a task does.</summary>
        public static async Task RunInScopeAsync(IServiceProvider services, Func<IServiceProvider, Task> work)
        {
            await using var scope = services.CreateAsyncScope();
            var previous = NopEngine.CurrentScope;
            NopEngine.CurrentScope = scope.ServiceProvider;
            try { await work(scope.ServiceProvider); }
            finally { NopEngine.CurrentScope = previous; }
        }

        private static async Task SeedAsync(IServiceProvider scope)
        {
            await scope.GetRequiredService<IRepository<Store>>().InsertAsync(new Store { Name = "Your store name", Url = "http://127.0.0.1:5080/" });
            var currency = new Currency { Name = "US Dollar", CurrencyCode = "USD", Rate = 1 };
            await scope.GetRequiredService<IRepository<Currency>>().InsertAsync(currency);
            await scope.GetRequiredService<IRepository<Currency>>().InsertAsync(new Currency { Name = "Euro", CurrencyCode = "EUR", Rate = 0.9m });
            await scope.GetRequiredService<ISettingService>().SaveSettingAsync(new CurrencySettings { PrimaryStoreCurrencyId = currency.Id });
            await scope.GetRequiredService<IRepository<Language>>().InsertAsync(new Language { Name = "English", LanguageCulture = "en-US" });
            await scope.GetRequiredService<ILocalizationService>().AddOrUpdateLocaleResourceAsync(
                new Dictionary<string, string> { ["Admin.Plugins.Saved"] = "The plugin settings have been saved." });
            var countries = scope.GetRequiredService<IRepository<Country>>();
            foreach (var (name, code) in new[] { ("United States", "US"), ("Canada", "CA"), ("United Kingdom", "GB"), ("Germany", "DE") })
                await countries.InsertAsync(new Country { Name = name, TwoLetterIsoCode = code });
            await scope.GetRequiredService<IRepository<StateProvince>>().InsertAsync(new StateProvince { CountryId = 1, Name = "Washington", Abbreviation = "WA" });
            var roles = scope.GetRequiredService<ICustomerService>();
            foreach (var role in new[] { "Administrators", NopCustomerDefaults.RegisteredRoleName, NopCustomerDefaults.GuestsRoleName })
                await roles.InsertCustomerRoleAsync(new CustomerRole { Name = role, SystemName = role, Active = true, IsSystemRole = true });
        }

        private static async Task InstallOrUpdatePluginAsync(IServiceProvider services, PluginDescriptor descriptor)
        {
            var pluginsInfo = services.GetRequiredService<PluginsInfo>();
            var installed = pluginsInfo.Load();
            var migrations = services.GetRequiredService<IMigrationManager>();
            // Every plugin assembly passed to AddNopHost is installed at the first start without
            // anyone asking for it, whereas in nopCommerce an administrator marks a plugin for
            // install and the host installs it at its next start.
            if (!installed.TryGetValue(descriptor.SystemName, out var version))
            {
                migrations.ApplyUpMigrations(descriptor.PluginType.Assembly);
                await RunInScopeAsync(services, scope => descriptor.Instance(scope).InstallAsync());
            }
            else if (decimal.Parse(version, System.Globalization.CultureInfo.InvariantCulture) < decimal.Parse(descriptor.Version, System.Globalization.CultureInfo.InvariantCulture))
            {
                migrations.ApplyUpMigrations(descriptor.PluginType.Assembly, MigrationProcessType.Update);
                await RunInScopeAsync(services, scope => descriptor.Instance(scope).UpdateAsync(version, descriptor.Version));
            }
            else
                return;
            installed[descriptor.SystemName] = descriptor.Version;
            pluginsInfo.Save(installed);
        }

        /// <summary>Uninstalls a plugin: its own uninstall, then its tables, then the host's record of it.</summary>
        public static async Task UninstallPluginAsync(this IServiceProvider services, string systemName)
        {
            var descriptor = services.GetServices<PluginDescriptor>().First(d => d.SystemName == systemName);
            await RunInScopeAsync(services, scope => descriptor.Instance(scope).UninstallAsync());
            services.GetRequiredService<IMigrationManager>().ApplyDownMigrations(descriptor.PluginType.Assembly);
            var pluginsInfo = services.GetRequiredService<PluginsInfo>();
            var installed = pluginsInfo.Load();
            installed.Remove(systemName);
            pluginsInfo.Save(installed);
        }

        /// <summary>Runs each enabled schedule task whose interval has passed since its last start.</summary>
        public static Task RunDueTasksAsync(IServiceProvider services) => RunInScopeAsync(services, async scope =>
        {
            foreach (var task in await scope.GetRequiredService<IScheduleTaskService>().GetAllTasksAsync())
                if (task.Enabled && (task.LastStartUtc == null || task.LastStartUtc.Value.AddSeconds(task.Seconds) <= DateTime.UtcNow))
                    await RunInScopeAsync(services, taskScope => taskScope.GetRequiredService<IScheduleTaskRunner>().ExecuteAsync(task));
        });
    }

    /// <summary>The host's task timer: checks the schedule tasks once a minute.</summary>
    public class ScheduleTaskTimer : BackgroundService
    {
        private readonly IServiceProvider _services;
        public ScheduleTaskTimer(IServiceProvider services) => _services = services;

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            using var timer = new PeriodicTimer(TimeSpan.FromMinutes(1));
            do
                await NopHost.RunDueTasksAsync(_services);
            while (await timer.WaitForNextTickAsync(stoppingToken));
        }
    }
}
