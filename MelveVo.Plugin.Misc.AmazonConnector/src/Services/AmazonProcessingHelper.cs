namespace MelveVo.Plugin.Misc.AmazonConnector.Services
{
    public static class AmazonProcessingHelper
    {
        /// <summary>
        /// The Amazon item title in the plain form a product name is compared with: trimmed, runs of white space made one space
        /// </summary>
        public static string SimpleProductName(string title)
        {
            return string.Join(" ", (title ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
