/*
 * Keeps the plugin's locale strings in step with en.json, a flat JSON object of key/value pairs
 * under Content/LocaleResources beside the plugin assembly. Install is simply an update: the whole
 * dictionary goes through the localization service's add-or-update call. Uninstall deletes by
 * prefix and then rereads the file, so the file must still exist at uninstall time.
 */
using System.Text.Json;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.AmazonConnector
{
    /// <summary>
    /// Adds, updates and removes the plugin's locale resources, read from Content/LocaleResources/en.json next to the plugin assembly
    /// </summary>
    public static class InstallLocaleResources
    {
        private static string LocaleFilePath
        {
            get
            {
                var assemblyLocation = typeof(InstallLocaleResources).Assembly.Location;
                // Assembly.Location is empty when the assembly is not loaded from a file, so the
                // app's base directory is used instead.
                var folder = string.IsNullOrEmpty(assemblyLocation) ? AppContext.BaseDirectory : Path.GetDirectoryName(assemblyLocation);
                return Path.Combine(folder, "Content", "LocaleResources", "en.json");
            }
        }

        private static Dictionary<string, string> ReadResources()
        {
            // A missing file makes File.ReadAllText throw, and any value that is not a string
            // fails deserialization.
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(LocaleFilePath));
        }

        private static ILocalizationService LocalizationService => EngineContext.Current.Resolve<ILocalizationService>();

        public static Task InstallAsync()
        {
            return UpdateAsync();
        }

        public static async Task UpdateAsync()
        {
            await LocalizationService.AddOrUpdateLocaleResourceAsync(ReadResources());
        }

        /// <summary>
        /// Deletes the resources under the prefix, and the file's keys that lie outside it
        /// </summary>
        public static async Task UnInstallAsync(string prefix)
        {
            var localizationService = LocalizationService;
            await localizationService.DeleteLocaleResourcesAsync(prefix);
            // Keys that start with the prefix, ignoring case, were already removed above. With
            // prefix "Admin.X.", a file key "admin.x.Title" is skipped while "Plugins.Y" is
            // deleted on its own.
            foreach (var key in ReadResources().Keys.Where(key => !key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            {
                await localizationService.DeleteLocaleResourcesAsync(key);
            }
        }
    }
}
