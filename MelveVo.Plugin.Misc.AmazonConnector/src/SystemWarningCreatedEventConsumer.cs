/*
 * Adds one entry to the admin system warnings when a new TestDataPlugin reports IsExpired, or, if
 * not expired, reports IsRegisted as false. Expiry takes precedence, so at most one warning is
 * added per event. The warning text is a localized resource, prefixed with the plugin's system
 * name and a separator string.
 */
using MelveVo.Plugin.Misc.AmazonConnector.Logger;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Web.Areas.Admin.Models.Common;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.AmazonConnector.Utilities;

namespace MelveVo.Plugin.Misc.AmazonConnector
{
    public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
    {
        private readonly ILocalizationService _localizationService;
        public SystemWarningCreatedEventConsumer(ILocalizationService localizationService)
        {
            _localizationService = localizationService;
        }
        public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
        {
            // The text stays empty when neither condition holds, and the check below then skips
            // adding a warning. It also stays empty if the resource lookup returns an empty
            // string.
            string warning = "";
            // A new instance is created on every event, so its state is read again each time the
            // warnings list is built.
            var testData = new TestDataPlugin();
            if (testData.IsExpired)
                warning = await _localizationService.GetResourceAsync(Obfuscation.StringResource("", 60023));
            else
                if (!testData.IsRegisted)
                    warning = await _localizationService.GetResourceAsync(Obfuscation.StringResource("", 59247));


            if (string.IsNullOrEmpty(warning))
                return;

            // With DontEncode set, the combined text, including the localized resource, is output
            // without HTML encoding.
            eventMessage.SystemWarnings.Add(new SystemWarningModel
            {
                Level = SystemWarningLevel.Warning,
                Text = PluginLog.SystemName + Obfuscation.StringResource("", 61753) + warning,
                DontEncode = true
            });
        }
    }
}
