namespace MelveVo.Plugin.Misc.AmazonConnector.Constants
{
    /// <summary>
    /// The connector's own status of an imported Amazon order
    /// </summary>
    public static class InternalOrderStatus
    {
        public const string CANCELLED = "CANCELLED";
        public const string UNPROCESSABLE = "UNPROCESSABLE";
    }
}
