using MelveVo.Plugin.Misc.AmazonConnector.Logger;

namespace MelveVo.Plugin.Misc.AmazonConnector
{
    /// <summary>
    /// Names the plugin uses for itself: system name, locale key prefix and schedule task types
    /// </summary>
    public static class AmazonConnectorDefaults
    {
        public static string SystemName => PluginLog.SystemName;

        /// <summary>
        /// Prefix of the plugin's locale resource keys
        /// </summary>
        public static string ResourceName => "Admin.MelveVo.Plugin.Misc.AmazonConnector.";

        /// <summary>
        /// Order sync task
        /// </summary>
        public static string SyncTaskType => typeof(AmazonConnectorTask).FullName;

        /// <summary>
        /// PII clean-up task
        /// </summary>
        public static string CleanUpTaskType => typeof(AmazonCleanUpTask).FullName;
    }
}
