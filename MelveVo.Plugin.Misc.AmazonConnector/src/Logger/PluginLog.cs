/*
 * Holds constants shared across the plugin: a version number, system names, a folder name and the
 * reference date that TestDataPlugin uses to decide license expiry.
 */
using System;

namespace MelveVo.Plugin.Misc.AmazonConnector.Logger
{
    public static class PluginLog
    {
        public const int Version = 303;

        public static string SystemName => "Misc.MelveVo.AmazonConnector";
        public static string SystemName2 => "Plugin.Misc.MelveVo.AmazonConnector";
        public static string SystemName2All => "Plugin.Misc.MelveVo.AmazonConnector.All";
        public static string SystemName3 => "MelveVo.AmazonConnector.Registration";

        public static string Folder => "MelveVo.AmazonConnector";

        public static DateTime NopCommerceReleaseDate => new DateTime(2022, 1, 5);

    }
}
