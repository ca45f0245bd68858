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
                var _pluginDescriptor = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(PluginLog.SystemName);
                if (_pluginDescriptor == null || !_pluginDescriptor.Installed)
                {
                    return;
                }

                var marketPlaceService = EngineContext.Current.Resolve<IAmazonProcessingService>();
                var awsSettings = EngineContext.Current.Resolve<AmazonSettings>();
                if (awsSettings.Enabled)
                {
                    await marketPlaceService.SyncAsync();
                }

                if (awsSettings.AccessPersonallyIdentifiableInformation)
                {
                    await marketPlaceService.DeleteOldPIIAsync();
                }
            }
            catch (Exception ex)
            {
                await EngineContext.Current.Resolve<ILogger>().ErrorAsync("MelveVo.Plugin.Payment.AmazonConnector.AmazonConnectorTask", ex);
            }
        }
    }
}
