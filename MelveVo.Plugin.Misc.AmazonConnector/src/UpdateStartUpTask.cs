/*
 * Runs at application startup, and only when the plugin is installed. It first moves each of the
 * discount and keep-alive schedule tasks from the old "Nop.Plugin.Misc.AmazonConnector" type name
 * to the "ZENDATRAAmazonConnector" name. Then, if the stored settings version is behind
 * PluginLog.Version, it runs the object context's upgrade script from the stored version and saves
 * the new version. It also creates the hourly keep-alive task if it does not exist.
 */
using Nop.Core.Domain.Tasks;
using Nop.Core.Infrastructure;
using MelveVo.Plugin.Misc.AmazonConnector.Data;
using MelveVo.Plugin.Misc.AmazonConnector.Logger;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Services.Tasks;
using System;

namespace MelveVo.Plugin.Misc.AmazonConnector
{
    public class UpdateStartUpTask : IStartupTask
    {
        /// <summary>
        /// Startup tasks run in ascending Order, so 100 places this after tasks with lower values.
        /// </summary>
        public int Order => 100;

        public void Execute()
        {
            var pluginDescriptor = EngineContext.Current.Resolve<IPluginFinder>().GetPluginDescriptorBySystemName(PluginLog.SystemName);
            if (pluginDescriptor == null || !pluginDescriptor.Installed)
                return;

            var settingService = EngineContext.Current.Resolve<ISettingService>();
            var connectorContext = EngineContext.Current.Resolve<AmazonConnectorObjectContext>();
            var scheduleTaskService = EngineContext.Current.Resolve<IScheduleTaskService>();

            var scheduleTask = scheduleTaskService.GetTaskByType("Nop.Plugin.Misc.AmazonConnector.Services.DiscountScheduleTask");
            // If no task with the new type name exists, the legacy record is retyped in place and
            // keeps its schedule. If both exist, the legacy duplicate is deleted. A later run
            // finds no legacy record and does nothing here.
            if (scheduleTask != null)
            {
                if (scheduleTaskService.GetTaskByType("Nop.Plugin.Misc.ZENDATRAAmazonConnector.Services.DiscountScheduleTask") == null)
                {
                    scheduleTask.Type = "Nop.Plugin.Misc.ZENDATRAAmazonConnector.Services.DiscountScheduleTask";
                    scheduleTaskService.UpdateTask(scheduleTask);
                }
                else
                {
                    scheduleTaskService.DeleteTask(scheduleTask);
                }
            }
            scheduleTask = scheduleTaskService.GetTaskByType("Nop.Plugin.Misc.AmazonConnector.Services.KeepAliveScheduleTask");
            if (scheduleTask != null)
            {
                if (scheduleTaskService.GetTaskByType("Nop.Plugin.Misc.ZENDATRAAmazonConnector.Services.KeepAliveScheduleTask") == null)
                {
                    scheduleTask.Type = "Nop.Plugin.Misc.ZENDATRAAmazonConnector.Services.KeepAliveScheduleTask";
                    scheduleTaskService.UpdateTask(scheduleTask);
                }
                else
                {
                    scheduleTaskService.DeleteTask(scheduleTask);
                }
            }

            var settings = EngineContext.Current.Resolve<AmazonSettings>();
            // When the stored version equals PluginLog.Version the whole block is skipped, so the
            // upgrade runs once per version increase.
            if (settings.Version < PluginLog.Version)
            {
                // The script gets the old version so it can apply only the later changes. It runs
                // before the new version is saved, so if it throws, the version stays old and the
                // upgrade is tried again on the next startup.
                connectorContext.UpdateInstallationScript(settings.Version);

                settings.Version = PluginLog.Version;
                settingService.SaveSetting(settings);

                scheduleTask = scheduleTaskService.GetTaskByType("Nop.Plugin.Misc.ZENDATRAAmazonConnector.Services.KeepAliveScheduleTask");
                // The keep-alive task is created only inside the upgrade branch. A task deleted
                // between upgrades is not recreated until the next version increase.
                if (scheduleTask == null)
                {
                    // Runs every 3600 seconds (hourly), enabled at once, and StopOnError false
                    // keeps it scheduled after a failing run.
                    scheduleTask = new ScheduleTask
                    {
                        Name = "Amazon Keep Alive Job",
                        Seconds = 3600,
                        Type = "Nop.Plugin.Misc.ZENDATRAAmazonConnector.Services.KeepAliveScheduleTask",
                        Enabled = true,
                        StopOnError = false
                    };
                    scheduleTaskService.InsertTask(scheduleTask);
                }
            }
        }
    }
}
