namespace MelveVo.Plugin.Misc.AmazonConnector.Services
{
    public interface IAmazonProcessingService
    {
        /// <summary>
        /// Imports Amazon orders and sends tracking numbers, per store
        /// </summary>
        Task SyncAsync();

        /// <summary>
        /// Clears the addresses of imported orders whose personal data is older than the retention time
        /// </summary>
        Task DeleteOldPIIAsync();

        /// <summary>
        /// Uploads the queued products' prices and stock quantities to Amazon
        /// </summary>
        Task UploadPriceQuantityAsync();
    }
}
