/*
 * Scheduled job that runs the Amazon sync and the deletion of old personal data through
 * IAmazonProcessingService while the plugin is installed. The sync depends on the Enabled setting
 * and the PII deletion on AccessPersonallyIdentifiableInformation, each checked separately. Any
 * exception is caught and logged, so the scheduler treats every run as finished.
 */
using System;
using System.Threading.Tasks;

using MelveVo.Plugin.Misc.AmazonConnector.Logger;
using MelveVo.Plugin.Misc.AmazonConnector.Services;

using Nop.Core.Infrastructure;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;

namespace MelveVo.Plugin.Misc.AmazonConnector
{
    public class AmazonConnectorTask : IScheduleTask
    {
        private readonly IPluginService _pluginService;

        public AmazonConnectorTask(IPluginService pluginService)
        {
            _pluginService = pluginService;
        }

        public async Task ExecuteAsync()
        {
            try
            {
                // Returns without work when the plugin is missing or uninstalled while a task
                // record still triggers this job.
                var pluginDescriptor = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(PluginLog.SystemName);
                if (pluginDescriptor == null || !pluginDescriptor.Installed)
                {
                    return;
                }

                var amazonProcessingService = EngineContext.Current.Resolve<IAmazonProcessingService>();
                var amazonSettings = EngineContext.Current.Resolve<AmazonSettings>();
                if (amazonSettings.Enabled)
                {
                    await amazonProcessingService.SyncAsync();
                }

                // Checked even when Enabled is false. An exception from SyncAsync jumps to the
                // catch block, which skips this step for that run.
                if (amazonSettings.AccessPersonallyIdentifiableInformation)
                {
                    await amazonProcessingService.DeleteOldPIIAsync();
                }
            }
            catch (Exception ex)
            {
                await EngineContext.Current.Resolve<ILogger>().ErrorAsync("MelveVo.Plugin.Payment.AmazonConnector.AmazonConnectorTask", ex);
            }
        }
    }
}
