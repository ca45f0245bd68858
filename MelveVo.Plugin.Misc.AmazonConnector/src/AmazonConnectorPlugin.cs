/*
 * Registers the connector with nopCommerce as a misc and widget plugin. It supplies the admin
 * configuration URL and a single product-details widget zone, and its install, uninstall and
 * update hooks maintain the stored AmazonSettings, locale resources, widget activation and hourly
 * schedule tasks. Install saves default settings and inserts each task only when no task of its
 * type is found. It also deletes tasks stored under the two Payment-namespace type names.
 * Uninstall removes every task, setting and resource that install adds. Update retypes those
 * Payment-namespace tasks to the current task classes, or deletes them when a task of the current
 * class already exists, so no second task of that type is created.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using FikaAmazonAPI.Utils;

using MelveVo.Plugin.Misc.AmazonConnector.Logger;

using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Infrastructure;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Misc.AmazonConnector
{
    /// <summary>
    /// Amazon Plugin
    /// </summary>
    public class AmazonConnectorPlugin : BasePlugin, IMiscPlugin, IWidgetPlugin
    {
        /// <summary>
        /// Used only to get the store root URL when building the configuration link.
        /// </summary>
        private readonly IWebHelper _webHelper;

        public AmazonConnectorPlugin(IWebHelper webHelper)
        {
            _webHelper = webHelper;
        }

        /// <summary>
        /// Gets a configuration page URL
        /// </summary>
        public override string GetConfigurationPageUrl()
        {
            // Appends the admin route to the store root returned by the web helper, giving the
            // absolute link opened when Configure is chosen in the plugin list.
            return _webHelper.GetStoreLocation() + "Admin/AmazonSettings/Configure";
        }

        /// <summary>
        /// Gets a list of available zones for showing the widget
        /// </summary>
        /// <returns>Widget zones</returns>
        public Task<IList<string>> GetWidgetZonesAsync()
        {
            // Only the admin product details block is offered, so the widget renders on the admin
            // product page and in no public store zone.
            return Task.FromResult<IList<string>>(new List<string> { AdminWidgetZones.ProductDetailsBlock });
        }


        /// <summary>
        /// Gets a name of a view component for displaying widget
        /// </summary>
        /// <param name="widgetZone">Name of the widget zone</param>
        /// <returns>View component name</returns>
        public string GetWidgetViewComponentName(string widgetZone)
        {
            // The zone argument is ignored: every zone maps to one component, whose name is the
            // plugin system name joined to ProductViewAmazonWidget by an underscore.
            return string.Concat(AmazonConnectorDefaults.SystemName, "_", "ProductViewAmazonWidget");
        }


        /// <summary>
        /// Keeps the plugin out of the admin widget list, so it cannot be switched on or off there;
        /// InstallAsync and UninstallAsync edit WidgetSettings directly instead.
        /// </summary>
        public bool HideInWidgetList => true;


        /// <summary>
        /// Install plugin
        /// </summary>
        public override async Task InstallAsync()
        {
            // Adds the plugin's locale strings; UninstallAsync removes them by
            // AmazonConnectorDefaults.ResourceName.
            await InstallLocaleResources.InstallAsync();

            var settingService = EngineContext.Current.Resolve<ISettingService>();
            // Saving the whole object writes every listed default and replaces any stored values.
            // Version is set to PluginLog.Version, so the version check in UpdateAsync skips its
            // block until the plugin's version rises.
            await settingService.SaveSettingAsync(new AmazonSettings
            {
                Enabled = true,
                MarketPlaceIds = MarketPlace.US.ID,
                SerialNumber = string.Empty,
                showDebugInfo = false,
                Version = PluginLog.Version,
                VirtualEmailAddress = "store@YourStore.com",
                NewProduct = NewProductAdjustment.CreateNew,
                LastUpdated = DateTime.UtcNow
            });


            var scheduleTaskService = EngineContext.Current.Resolve<IScheduleTaskService>();

            //schedule task
            var syncTask = await scheduleTaskService.GetTaskByTypeAsync(AmazonConnectorDefaults.SyncTaskType);
            // The null check stops a reinstall from adding a second task of the same type. Seconds
            // = 3600 runs the task hourly, and StopOnError = false keeps it scheduled after a
            // failed run.
            if (syncTask == null)
            {
                await scheduleTaskService.InsertTaskAsync(new ScheduleTask
                {
                    Name = "Amazon Sync",
                    Seconds = 3600,
                    Type = AmazonConnectorDefaults.SyncTaskType,
                    Enabled = true,
                    StopOnError = false,
                });
            }

            //schedule task
            var cleanUpTask = await scheduleTaskService.GetTaskByTypeAsync(AmazonConnectorDefaults.CleanUpTaskType);
            // Same guard and hourly schedule for the cleanup task.
            if (cleanUpTask == null)
            {
                await scheduleTaskService.InsertTaskAsync(new ScheduleTask
                {
                    Name = "Amazon PII Cleanup",
                    Seconds = 3600,
                    Type = AmazonConnectorDefaults.CleanUpTaskType,
                    Enabled = true,
                    StopOnError = false,
                });
            }

            // Shared helper, also called by UpdateAsync, so both paths create the price and
            // quantity task the same way.
            await InsertPriceQuantityTaskAsync(scheduleTaskService);

            //delete old task
            var oldSyncTask = await scheduleTaskService.GetTaskByTypeAsync("MelveVo.Plugin.Payment.AmazonConnector.AmazonConnectorTask");
            // Any task stored under this Payment-namespace type name is deleted; when the lookup
            // finds none, nothing changes.
            if (oldSyncTask != null)
            {
                await scheduleTaskService.DeleteTaskAsync(oldSyncTask);
            }

            var oldCleanUpTask = await scheduleTaskService.GetTaskByTypeAsync("MelveVo.Plugin.Payment.AmazonConnector.CleanUpTask");
            if (oldCleanUpTask != null)
            {
                await scheduleTaskService.DeleteTaskAsync(oldCleanUpTask);
            }

            //register
            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            // Because HideInWidgetList is true, the plugin activates itself here. The Contains
            // check prevents a duplicate entry and an unneeded settings write on reinstall.
            if (!widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
                await settingService.SaveSettingAsync(widgetSettings);
            }

            await base.InstallAsync();
        }

        /// <summary>
        /// Uninstall plugin
        /// </summary>
        public override async Task UninstallAsync()
        {
            //locales
            await InstallLocaleResources.UnInstallAsync(AmazonConnectorDefaults.ResourceName);

            // Each lookup returns at most one task per type, so each block below deletes only that
            // task. Every type the plugin inserts or renames is checked, including both
            // Payment-namespace names.
            var scheduleTaskService = EngineContext.Current.Resolve<IScheduleTaskService>();

            //schedule task - unregister
            var syncTask = await scheduleTaskService.GetTaskByTypeAsync(AmazonConnectorDefaults.SyncTaskType);
            if (syncTask != null)
            {
                await scheduleTaskService.DeleteTaskAsync(syncTask);
            }

            //schedule task - unregister
            var cleanUpTask = await scheduleTaskService.GetTaskByTypeAsync(AmazonConnectorDefaults.CleanUpTaskType);
            if (cleanUpTask != null)
            {
                await scheduleTaskService.DeleteTaskAsync(cleanUpTask);
            }

            //schedule task - unregister
            var oldSyncTask = await scheduleTaskService.GetTaskByTypeAsync("MelveVo.Plugin.Payment.AmazonConnector.AmazonConnectorTask");
            if (oldSyncTask != null)
            {
                await scheduleTaskService.DeleteTaskAsync(oldSyncTask);
            }

            var oldCleanUpTask = await scheduleTaskService.GetTaskByTypeAsync("MelveVo.Plugin.Payment.AmazonConnector.CleanUpTask");
            if (oldCleanUpTask != null)
            {
                await scheduleTaskService.DeleteTaskAsync(oldCleanUpTask);
            }

            // Looked up by the class full name, the same key InsertPriceQuantityTaskAsync stores.
            var priceQuantityTask = await scheduleTaskService.GetTaskByTypeAsync(typeof(AmazonPriceQuantityTask).FullName);
            if (priceQuantityTask != null)
            {
                await scheduleTaskService.DeleteTaskAsync(priceQuantityTask);
            }


            var settingService = EngineContext.Current.Resolve<ISettingService>();

            //widget
            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            // Removes the system name from the active widget list, mirroring the registration in
            // InstallAsync.
            if (widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
                await settingService.SaveSettingAsync(widgetSettings);
            }

            // Deletes every stored AmazonSettings value, so a later install starts again from the
            // defaults written in InstallAsync.
            await settingService.DeleteSettingAsync<AmazonSettings>();
            await base.UninstallAsync();
        }

        /// <summary>
        /// Update plugin
        /// </summary>
        /// <param name="currentVersion">Current version of the plugin</param>
        /// <param name="targetVersion">New version of the plugin</param>
        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            var scheduleTaskService = EngineContext.Current.Resolve<IScheduleTaskService>();

            // A task found under the Payment-namespace type is retyped in place, which keeps its
            // schedule and enabled flag. If a task of AmazonConnectorTask already exists, the
            // Payment-namespace task is deleted instead, so the sync is not scheduled twice.
            var oldSyncTask = await scheduleTaskService.GetTaskByTypeAsync("MelveVo.Plugin.Payment.AmazonConnector.AmazonConnectorTask");
            if (oldSyncTask != null)
            {
                var newSyncTask = await scheduleTaskService.GetTaskByTypeAsync(typeof(AmazonConnectorTask).FullName);

                if (newSyncTask == null)
                {
                    oldSyncTask.Type = typeof(AmazonConnectorTask).FullName;
                    await scheduleTaskService.UpdateTaskAsync(oldSyncTask);
                }
                else
                {
                    await scheduleTaskService.DeleteTaskAsync(oldSyncTask);
                }
            }

            // Same retype-or-delete rule, applied to the cleanup task.
            var oldCleanUpTask = await scheduleTaskService.GetTaskByTypeAsync("MelveVo.Plugin.Payment.AmazonConnector.CleanUpTask");
            if (oldCleanUpTask != null)
            {
                var newCleanUpTask = await scheduleTaskService.GetTaskByTypeAsync(typeof(AmazonCleanUpTask).FullName);

                if (newCleanUpTask == null)
                {
                    oldCleanUpTask.Type = typeof(AmazonCleanUpTask).FullName;
                    await scheduleTaskService.UpdateTaskAsync(oldCleanUpTask);
                }
                else
                {
                    await scheduleTaskService.DeleteTaskAsync(oldCleanUpTask);
                }
            }

            // Inserts the price and quantity task for installs that lack it; if the task is
            // already present, nothing changes.
            await InsertPriceQuantityTaskAsync(scheduleTaskService);

            var amazonSettings = EngineContext.Current.Resolve<AmazonSettings>();
            // Runs once per version rise: the new Version is saved before the remaining steps, so
            // a repeat call fails the comparison. Example: a stored 3 with PluginLog.Version 4
            // enters the block, and the next call compares 4 < 4 and skips it.
            if (amazonSettings.Version < PluginLog.Version)
            {
                amazonSettings.Version = PluginLog.Version;
                await settingService.SaveSettingAsync(amazonSettings);

                //locales
                await InstallLocaleResources.UpdateAsync();

                // Inserts a cleanup task only when none of the AmazonCleanUpTask type exists,
                // which includes one produced by the retyping above.
                var scheduleTask = await scheduleTaskService.GetTaskByTypeAsync(typeof(AmazonCleanUpTask).FullName);
                if (scheduleTask == null)
                {
                    scheduleTask = new ScheduleTask
                    {
                        Name = "Amazon Sync",
                        //each 1 hour
                        Seconds = 3600,
                        Type = typeof(AmazonCleanUpTask).FullName,
                        Enabled = true,
                        StopOnError = false,
                    };
                    await scheduleTaskService.InsertTaskAsync(scheduleTask);
                }
            }
        }

        /// <summary>
        /// Registers the upload of the queued products' prices and quantities, unless it is registered
        /// </summary>
        private static async Task InsertPriceQuantityTaskAsync(IScheduleTaskService scheduleTaskService)
        {
            // The type full name is the only key, so calls from both InstallAsync and UpdateAsync
            // add at most one task of this type.
            if (await scheduleTaskService.GetTaskByTypeAsync(typeof(AmazonPriceQuantityTask).FullName) == null)
            {
                await scheduleTaskService.InsertTaskAsync(new ScheduleTask
                {
                    Name = "Amazon Price and Quantity Upload",
                    Seconds = 3600,
                    Type = typeof(AmazonPriceQuantityTask).FullName,
                    Enabled = true,
                    StopOnError = false,
                });
            }
        }
    }
}
