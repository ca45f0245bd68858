/*
 * Runs as a scheduled task that uploads prices and stock quantities to Amazon through the
 * processing service. It does so only when the plugin is installed and AmazonSettings.Enabled is
 * true. Settings, the processing service and the logger are resolved from the engine container on
 * each run, not injected. Any exception is caught and logged, so a failed run never reaches the
 * scheduler.
 */
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Logging;
using Nop.Core.Events;
using Nop.Services.Events;
using Nop.Core.Infrastructure;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using System;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.AmazonConnector.Logger;
using MelveVo.Plugin.Misc.AmazonConnector.Utilities;

namespace MelveVo.Plugin.Misc.AmazonConnector;
public class AmazonPriceQuantityTask : IScheduleTask
{
    private readonly IPluginService _pluginService;

    public AmazonPriceQuantityTask(IPluginService pluginService)
    {
        _pluginService = pluginService;
    }

    public async Task ExecuteAsync()
    {
        try
        {
            // The lookup uses InstalledOnly mode. The Installed check below still returns early
            // for a descriptor that is not marked installed.
            var pluginDescriptor = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(PluginLog.SystemName, LoadPluginsMode.InstalledOnly);
            if (pluginDescriptor is null || !pluginDescriptor.Installed)
                return;

            if (EngineContext.Current.Resolve<AmazonSettings>().Enabled)
            {
                await EngineContext.Current.Resolve<Services.IAmazonProcessingService>().UploadPriceQuantityAsync();
            }

        }
        catch (Exception exc)
        {
            // The exception goes to the logger with the message text, so its details are kept with
            // the error entry.
            await EngineContext.Current.Resolve<ILogger>().ErrorAsync(Obfuscation.StringResource("", 61309), exc);
        }
    }

}
