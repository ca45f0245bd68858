using System.Globalization;
using System.Text;
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using MelveVo.Plugin.Misc.AmazonConnector.Services.Caching;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Services.Catalog;
using Nop.Services.Caching;
using Nop.Services.Logging;
using static FikaAmazonAPI.Utils.Constants;

namespace MelveVo.Plugin.Misc.AmazonConnector.Services;

/// <summary>
/// Provides the functionality for processing and uploading product data to Amazon using the Amazon API.
/// </summary>
public partial class AmazonProcessingService : IAmazonProcessingService
{
    /// <summary>
    /// Uploads the specified list of product records to Amazon using template data.
    /// </summary>
    /// <param name="products">A list of products <see cref="Product"/> to update in Amazon.</param>
    /// <param name="amazonSettings">The <see cref="AmazonSettings"/> containing Amazon configuration details.</param>
    /// <param name="store">The current <see cref="Store"/> to accociate upload with.</param>
    /// <returns>
    /// True if the upload response is success, otherwise false.
    /// </returns>
    public async Task<bool> UploadProductsToAmazonAsync(IList<Product> products, AmazonSettings amazonSettings, Store store)
    {
        var nl = Environment.NewLine;
        var stringBuilder = new StringBuilder();
        stringBuilder.AppendLine(string.Join(nl, EncodingType, MessageType, Header));
        var headerLength = stringBuilder.Length;
        foreach (var product in products)
        {
            var sku = "";
            switch (amazonSettings.ProductKey)
            {
                case ProductKey.Id:
                    sku = product.Id.ToString();
                    break;
                case ProductKey.Sku:
                    sku = product.Sku;
                    break;
                case ProductKey.Gtin:
                    sku = product.Gtin;
                    break;
                case ProductKey.ManufacturerPartNumber:
                    sku = product.ManufacturerPartNumber;
                    break;
                case ProductKey.ASIN:
                    var asin = await _amazonConnectorService.GetAmazonASINByProductIdAsync(product.Id);
                    if (asin != null)
                    {
                        sku = asin.ASIN;
                    }
                    break;
                default:
                    break;
            }
            if (!string.IsNullOrWhiteSpace(sku))
            {
                var price = "";
                if (amazonSettings.UploadPrice)
                {
                    var markedUpPrice = Math.Round(product.Price * (amazonSettings.PriceMarkup / 100m + 1m), 2);
                    price = markedUpPrice.ToString(CultureInfo.InvariantCulture);
                }
                var quantity = "";
                if (amazonSettings.UploadStockQuantity)
                {
                    quantity = product.StockQuantity.ToString();
                }
                stringBuilder.AppendLine(string.Format(PriceInventoryTemplate, nl, sku, price, quantity));
            }
        }
        if (debugInfoEnabled)
        {
            await LogMessageAsync(stringBuilder.ToString());
        }
        if (stringBuilder.Length == headerLength)
        {
            return true;
        }
        _amazonConnection = GetAmazonConnection(amazonSettings);
        return await SendData(stringBuilder.ToString(), store, FeedType.POST_FLAT_FILE_LISTINGS_DATA);
    }
}
