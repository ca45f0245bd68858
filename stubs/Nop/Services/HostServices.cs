// Stand-in for the nopCommerce host: customers, settings, plugins, schedule tasks and notifications, as the plugin calls them.
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Logging;
using Nop.Services.Plugins;

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Task<Customer> GetCustomerByIdAsync(int customerId);
        Task<Customer> GetCustomerByEmailAsync(string email);
        Task InsertCustomerAsync(Customer customer);
        Task UpdateCustomerAsync(Customer customer);
        Task InsertCustomerPasswordAsync(CustomerPassword customerPassword);
        Task<IList<CustomerRole>> GetAllCustomerRolesAsync();
        Task<IList<CustomerRole>> GetCustomerRolesAsync(Customer customer);
        Task<CustomerRole> GetCustomerRoleBySystemNameAsync(string systemName);
        Task InsertCustomerRoleAsync(CustomerRole customerRole);
        Task AddCustomerRoleMappingAsync(CustomerCustomerRoleMapping roleMapping);
        Task RemoveCustomerRoleMappingAsync(Customer customer, CustomerRole role);
    }

    public class CustomerService : ICustomerService
    {
        private readonly IRepository<Customer> _customerRepository;
        private readonly IRepository<CustomerPassword> _passwordRepository;
        private readonly IRepository<CustomerRole> _roleRepository;
        private readonly IRepository<CustomerCustomerRoleMapping> _mappingRepository;

        public CustomerService(IRepository<Customer> customerRepository, IRepository<CustomerPassword> passwordRepository,
            IRepository<CustomerRole> roleRepository, IRepository<CustomerCustomerRoleMapping> mappingRepository)
        {
            _customerRepository = customerRepository;
            _passwordRepository = passwordRepository;
            _roleRepository = roleRepository;
            _mappingRepository = mappingRepository;
        }

        public async Task<Customer> GetCustomerByIdAsync(int customerId) =>
            customerId == 0 ? null : await _customerRepository.Table.FirstOrDefaultAsync(c => c.Id == customerId);

        public async Task<Customer> GetCustomerByEmailAsync(string email) => string.IsNullOrWhiteSpace(email) ? null :
            await _customerRepository.Table.OrderBy(c => c.Id).FirstOrDefaultAsync(c => c.Email == email);

        public Task InsertCustomerAsync(Customer customer) => _customerRepository.InsertAsync(customer);
        public Task UpdateCustomerAsync(Customer customer) => _customerRepository.UpdateAsync(customer);
        public Task InsertCustomerPasswordAsync(CustomerPassword customerPassword) => _passwordRepository.InsertAsync(customerPassword);

        /// <summary>
        /// Inactive roles are returned as well, whereas nopCommerce's GetAllCustomerRolesAsync
        /// leaves out roles that are not Active unless showHidden is set.
        /// </summary>
        public async Task<IList<CustomerRole>> GetAllCustomerRolesAsync() => await _roleRepository.Table.ToListAsync();

        /// <summary>
        /// Inactive roles mapped to the customer are returned as well, whereas nopCommerce filters
        /// them out unless showHidden is set.
        /// </summary>
        public async Task<IList<CustomerRole>> GetCustomerRolesAsync(Customer customer) =>
            await _roleRepository.Table.Where(r => _mappingRepository.Table.Any(m => m.CustomerId == customer.Id && m.CustomerRoleId == r.Id)).ToListAsync();

        public async Task<CustomerRole> GetCustomerRoleBySystemNameAsync(string systemName) =>
            await _roleRepository.Table.FirstOrDefaultAsync(r => r.SystemName == systemName);

        public Task InsertCustomerRoleAsync(CustomerRole customerRole) => _roleRepository.InsertAsync(customerRole);
        public Task AddCustomerRoleMappingAsync(CustomerCustomerRoleMapping roleMapping) => _mappingRepository.InsertAsync(roleMapping);

        public async Task RemoveCustomerRoleMappingAsync(Customer customer, CustomerRole role)
        {
            foreach (var mapping in await _mappingRepository.Table.Where(m => m.CustomerId == customer.Id && m.CustomerRoleId == role.Id).ToListAsync())
                await _mappingRepository.DeleteAsync(mapping);
        }
    }
}

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
        Task<ISettings> LoadSettingAsync(Type type, int storeId = 0);
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector,
            bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
        Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false);
        Task ClearCacheAsync();
    }

    /// <summary>Settings as key/value rows per store ("classname.property"); a store without its own row reads the shared one (store 0).</summary>
    public class SettingService : ISettingService
    {
        private readonly IRepository<Setting> _settingRepository;
        public SettingService(IRepository<Setting> settingRepository) => _settingRepository = settingRepository;

        private static string Key(Type type, string property) => $"{type.Name}.{property}".ToLowerInvariant();
        private static string Key<T, TPropType>(Expression<Func<T, TPropType>> keySelector) =>
            Key(typeof(T), ((MemberExpression)keySelector.Body).Member.Name);

        private static string ToText(object value) => value switch
        {
            null => "",
            DateTime date => date.ToString("o", CultureInfo.InvariantCulture),
            List<string> list => string.Join(",", list),
            _ => TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value)
        };

        private static object FromText(string text, Type type) =>
            type == typeof(DateTime) ? DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
            : type == typeof(List<string>) ? text.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList()
            : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);

        private async Task<Setting> FindAsync(string key, int storeId) =>
            await _settingRepository.Table.FirstOrDefaultAsync(s => s.Name == key && s.StoreId == storeId);

        public async Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new() => (T)await LoadSettingAsync(typeof(T), storeId);

        public async Task<ISettings> LoadSettingAsync(Type type, int storeId = 0)
        {
            var settings = (ISettings)Activator.CreateInstance(type);
            var prefix = Key(type, string.Empty);
            var rows = await _settingRepository.Table.Where(s => s.Name.StartsWith(prefix) && (s.StoreId == storeId || s.StoreId == 0)).ToListAsync();
            foreach (var property in type.GetProperties().Where(p => p.CanRead && p.CanWrite))
            {
                var key = Key(type, property.Name);
                var setting = rows.FirstOrDefault(s => s.Name == key && s.StoreId == storeId) ?? rows.FirstOrDefault(s => s.Name == key && s.StoreId == 0);
                // The stored text is converted without a check, so a value that the type's
                // converter cannot read throws here, whereas nopCommerce skips a property whose
                // converter cannot convert from string or rejects the value, and leaves that
                // property's default in place.
                if (setting != null)
                    property.SetValue(settings, FromText(setting.Value, property.PropertyType));
            }
            return settings;
        }

        public async Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite))
                await SetSettingAsync(Key(typeof(T), property.Name), property.GetValue(settings), storeId);
        }

        /// <summary>
        /// clearCache is ignored here, whereas nopCommerce clears its settings cache after saving
        /// when it is true.
        /// </summary>
        public Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true)
            where T : ISettings, new() => SetSettingAsync(Key(keySelector), keySelector.Compile()(settings), storeId);

        public async Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector,
            bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            if (overrideForStore || storeId == 0)
                await SaveSettingAsync(settings, keySelector, storeId, clearCache);
            else if (await FindAsync(Key(keySelector), storeId) is { } setting)
                await _settingRepository.DeleteAsync(setting);
        }

        public async Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0)
            where T : ISettings, new() => await FindAsync(Key(keySelector), storeId) != null;

        public async Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            var keys = typeof(T).GetProperties().Select(p => Key(typeof(T), p.Name)).ToList();
            foreach (var setting in await _settingRepository.Table.Where(s => keys.Contains(s.Name)).ToListAsync())
                await _settingRepository.DeleteAsync(setting);
        }

        public async Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false)
        {
            // A null key throws on Trim here, whereas nopCommerce returns defaultValue for a null
            // or empty key.
            var setting = await FindAsync(key.Trim().ToLowerInvariant(), storeId)
                          ?? (loadSharedValueIfNotFound && storeId > 0 ? await FindAsync(key.Trim().ToLowerInvariant(), 0) : null);
            return setting == null ? defaultValue : (T)FromText(setting.Value, typeof(T));
        }

        private async Task SetSettingAsync<T>(string key, T value, int storeId = 0)
        {
            key = key.Trim().ToLowerInvariant();
            var setting = await FindAsync(key, storeId);
            if (setting == null)
                await _settingRepository.InsertAsync(new Setting { Name = key, Value = ToText(value), StoreId = storeId });
            else
            {
                setting.Value = ToText(value);
                await _settingRepository.UpdateAsync(setting);
            }
        }

        // Settings are read from their rows each time, so there is no cache to clear.
        public Task ClearCacheAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Plugins
{
    public enum LoadPluginsMode { All, InstalledOnly, NotInstalledOnly }

    public interface IPlugin
    {
        PluginDescriptor PluginDescriptor { get; set; }
        string GetConfigurationPageUrl();
        Task InstallAsync();
        Task UninstallAsync();
        Task UpdateAsync(string currentVersion, string targetVersion);
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual PluginDescriptor PluginDescriptor { get; set; }
        public virtual string GetConfigurationPageUrl() => null;
        public virtual Task InstallAsync() => Task.CompletedTask;
        public virtual Task UninstallAsync() => Task.CompletedTask;
        public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
    }

    /// <summary>A plugin as the host knows it: its plugin.json, its plugin class, and whether it is installed.</summary>
    public class PluginDescriptor
    {
        public string SystemName { get; set; }
        public string Version { get; set; }
        public bool Installed { get; set; }
        public Type PluginType { get; set; }

        public static PluginDescriptor Load(Assembly assembly)
        {
            var file = Path.Combine(Path.GetDirectoryName(assembly.Location)!, "plugin.json");
            var descriptor = JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(file));
            descriptor.PluginType = assembly.GetTypes().First(t => !t.IsAbstract && typeof(IPlugin).IsAssignableFrom(t));
            return descriptor;
        }

        public IPlugin Instance(IServiceProvider serviceProvider)
        {
            var plugin = (IPlugin)ActivatorUtilities.CreateInstance(serviceProvider, PluginType);
            plugin.PluginDescriptor = this;
            return plugin;
        }
    }

    /// <summary>The host's record of installed plugins and their versions: App_Data/plugins.json, system name to version.</summary>
    public class PluginsInfo
    {
        private readonly string _path;
        public PluginsInfo(string path) => _path = path;

        /// <summary>
        /// This file holds one map from system name to version, rewritten at once on each change,
        /// whereas nopCommerce's plugins.json keeps installed plugins as a list of descriptors
        /// together with the plugins pending install, uninstall or delete, which it applies at the
        /// next start.
        /// </summary>
        public Dictionary<string, string> Load() => File.Exists(_path)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_path)) : new Dictionary<string, string>();

        public void Save(Dictionary<string, string> installed)
        {
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllText(_path, JsonSerializer.Serialize(installed, new JsonSerializerOptions { WriteIndented = true }));
        }
    }

    public interface IPluginService
    {
        Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName,
            LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin;
    }

    public class PluginService : IPluginService
    {
        private readonly IEnumerable<PluginDescriptor> _descriptors;
        private readonly PluginsInfo _pluginsInfo;

        public PluginService(IEnumerable<PluginDescriptor> descriptors, PluginsInfo pluginsInfo)
        {
            _descriptors = descriptors;
            _pluginsInfo = pluginsInfo;
        }

        public Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName,
            LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin
        {
            var descriptor = _descriptors.FirstOrDefault(d => d.SystemName == systemName && typeof(TPlugin).IsAssignableFrom(d.PluginType));
            if (descriptor == null)
                return Task.FromResult<PluginDescriptor>(null);
            descriptor.Installed = _pluginsInfo.Load().ContainsKey(systemName);
            return Task.FromResult(loadMode switch
            {
                LoadPluginsMode.InstalledOnly when !descriptor.Installed => null,
                LoadPluginsMode.NotInstalledOnly when descriptor.Installed => null,
                _ => descriptor
            });
        }
    }
}

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin : IPlugin
    {
        Task<IList<string>> GetWidgetZonesAsync();
        string GetWidgetViewComponentName(string widgetZone);
        bool HideInWidgetList { get; }
    }
}

namespace Nop.Services.ScheduleTasks
{
    public interface IScheduleTask
    {
        Task ExecuteAsync();
    }

    public interface IScheduleTaskService
    {
        Task<IList<ScheduleTask>> GetAllTasksAsync();
        Task<ScheduleTask> GetTaskByTypeAsync(string type);
        Task InsertTaskAsync(ScheduleTask task);
        Task UpdateTaskAsync(ScheduleTask task);
        Task DeleteTaskAsync(ScheduleTask task);
    }

    public class ScheduleTaskService : IScheduleTaskService
    {
        private readonly IRepository<ScheduleTask> _taskRepository;
        public ScheduleTaskService(IRepository<ScheduleTask> taskRepository) => _taskRepository = taskRepository;

        public async Task<IList<ScheduleTask>> GetAllTasksAsync() => await _taskRepository.Table.ToListAsync();
        public async Task<ScheduleTask> GetTaskByTypeAsync(string type) => string.IsNullOrWhiteSpace(type) ? null :
            await _taskRepository.Table.FirstOrDefaultAsync(t => t.Type == type.Trim());
        public Task InsertTaskAsync(ScheduleTask task) => _taskRepository.InsertAsync(task);
        public Task UpdateTaskAsync(ScheduleTask task) => _taskRepository.UpdateAsync(task);
        public Task DeleteTaskAsync(ScheduleTask task) => _taskRepository.DeleteAsync(task);
    }

    public interface IScheduleTaskRunner
    {
        Task ExecuteAsync(ScheduleTask scheduleTask, bool forceRun = false, bool throwException = false, bool ensureRunOnOneWebFarmInstance = true);
    }

    /// <summary>Creates the task's class by its type name and runs it, recording start, end and success times.</summary>
    public class ScheduleTaskRunner : IScheduleTaskRunner
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IScheduleTaskService _taskService;
        private readonly ILogger _logger;

        public ScheduleTaskRunner(IServiceProvider serviceProvider, IScheduleTaskService taskService, ILogger logger)
        {
            _serviceProvider = serviceProvider;
            _taskService = taskService;
            _logger = logger;
        }

        public async Task ExecuteAsync(ScheduleTask scheduleTask, bool forceRun = false, bool throwException = false, bool ensureRunOnOneWebFarmInstance = true)
        {
            // ensureRunOnOneWebFarmInstance is ignored here, whereas nopCommerce uses it to run
            // the task under a lock so that only one instance of a web farm runs it.
            if (!scheduleTask.Enabled && !forceRun)
                return;
            scheduleTask.LastStartUtc = DateTime.UtcNow;
            try
            {
                var type = Type.GetType(scheduleTask.Type)
                           ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(scheduleTask.Type)).FirstOrDefault(t => t != null)
                           ?? throw new NopException($"Schedule task type {scheduleTask.Type} is not found");
                await ((IScheduleTask)ActivatorUtilities.CreateInstance(_serviceProvider, type)).ExecuteAsync();
                scheduleTask.LastSuccessUtc = DateTime.UtcNow;
            }
            catch (Exception exception)
            {
                await _logger.ErrorAsync($"Error while running the '{scheduleTask.Name}' schedule task. {exception.Message}", exception);
                if (throwException)
                    throw;
            }
            finally
            {
                scheduleTask.LastEndUtc = DateTime.UtcNow;
                await _taskService.UpdateTaskAsync(scheduleTask);
            }
        }
    }
}

namespace Nop.Services.Messages
{
    public enum NotifyType { Success, Error }

    public interface INotificationService
    {
        void SuccessNotification(string message, bool encode = true);
        void ErrorNotification(string message, bool encode = true);
        IList<(NotifyType Type, string Message)> Notifications { get; }
    }

    /// <summary>Keeps the notifications of one request for the page it renders.</summary>
    public class NotificationService : INotificationService
    {
        public IList<(NotifyType Type, string Message)> Notifications { get; } = new List<(NotifyType, string)>();
        /// <summary>
        /// encode is ignored and the message is kept as given, whereas nopCommerce HTML-encodes it
        /// when encode is true. nopCommerce also keeps notifications in TempData so they survive a
        /// redirect, whereas this list lives only as long as its service scope.
        /// </summary>
        public void SuccessNotification(string message, bool encode = true) => Notifications.Add((NotifyType.Success, message));
        public void ErrorNotification(string message, bool encode = true) => Notifications.Add((NotifyType.Error, message));
    }
}
