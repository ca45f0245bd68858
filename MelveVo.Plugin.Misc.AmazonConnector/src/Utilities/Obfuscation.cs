namespace MelveVo.Plugin.Misc.AmazonConnector.Utilities
{
    /// <summary>
    /// Stands for the strings the original code hides. Hidden strings stay hidden: there is no decoder,
    /// and the text argument comes back unchanged.
    /// </summary>
    public static class Obfuscation
    {
        public static string StringResource(string text, int id) => text;
    }
}
