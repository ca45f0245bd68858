/*
 * Deletes old personal data from imported orders on each scheduled run, but only when the plugin
 * is installed and the Amazon settings allow access to personal data. Settings and services are
 * resolved from the engine at run time. Any exception is logged under the task's type name and
 * does not propagate to the scheduler.
 */
using MelveVo.Plugin.Misc.AmazonConnector.Logger;
using MelveVo.Plugin.Misc.AmazonConnector.Services;
using Nop.Core.Infrastructure;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;

namespace MelveVo.Plugin.Misc.AmazonConnector
{
    /// <summary>
    /// "Amazon PII Cleanup": removes old personally identifiable information from imported orders
    /// </summary>
    public class AmazonCleanUpTask : IScheduleTask
    {
        private readonly IPluginService _pluginService;

        public AmazonCleanUpTask(IPluginService pluginService)
        {
            _pluginService = pluginService;
        }

        public async Task ExecuteAsync()
        {
            try
            {
                var pluginDescriptor = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(PluginLog.SystemName);
                if (pluginDescriptor?.Installed == true && EngineContext.Current.Resolve<AmazonSettings>().AccessPersonallyIdentifiableInformation)
                    await EngineContext.Current.Resolve<IAmazonProcessingService>().DeleteOldPIIAsync();
            }
            catch (Exception ex)
            {
                await EngineContext.Current.Resolve<ILogger>().ErrorAsync(typeof(AmazonCleanUpTask).FullName, ex);
            }
        }
    }
}
