using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using Nop.Core.Domain.Catalog;

namespace MelveVo.Plugin.Misc.AmazonConnector.Services
{
    /// <summary>
    /// The plugin's data: ASINs, shipments and products queued for Amazon, orders holding personal data
    /// </summary>
    public interface IAmazonConnectorService
    {
        Task<Product> GetProductByASINAsync(string asin);
        Task<AmazonASIN> GetAmazonASINByProductIdAsync(int productId);
        Task DeleteAmazonASINAsync(AmazonASIN amazonASIN);
        Task DeleteAmazonASINByProductIdAsync(int productId);
        Task InsertAmazonASINAsync(AmazonASIN amazonASIN);
        Task UpdateAmazonASINAsync(AmazonASIN amazonASIN);

        Task<IList<AmazonShipment>> GetAmazonShipmentsAsync();
        Task DeleteAmazonShipmentAsync(AmazonShipment amazonShipment);
        Task InsertAmazonShipmentAsync(AmazonShipment amazonShipment);

        Task<IList<AmazonPriceQuantity>> GetAmazonPriceQuantitiesAsync();
        Task DeleteAmazonPriceQuantityAsync(AmazonPriceQuantity amazonPriceQuantity);
        Task InsertAmazonPriceQuantityAsync(AmazonPriceQuantity amazonPriceQuantity);

        Task<IList<AmazonPII>> GetAmazonPIIsAsync(int days = 0);
        Task DeleteAmazonPIIAsync(AmazonPII amazonPII);
        Task InsertAmazonPIIAsync(AmazonPII amazonPII);

        /// <summary>
        /// The distinct marketplace ids set in the stores' Amazon settings
        /// </summary>
        Task<List<string>> GetAmazonSitesAsync();
    }
}
