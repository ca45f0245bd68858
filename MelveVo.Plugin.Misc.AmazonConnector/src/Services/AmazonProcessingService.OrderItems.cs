/*
 * Fetches the line items of one Amazon order through the SP-API connection and returns them with a
 * flag that is set when the call throws. A trace of the request, any error and each item's details
 * is built up and written to the logger only when debug info is enabled.
 */
using FikaAmazonAPI.AmazonSpApiSDK.Models.Orders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.AmazonConnector.Services
{
    public partial class AmazonProcessingService : IAmazonProcessingService
    {
        #region Methods

        public async Task<(IList<OrderItem> items, bool error)> FetchOrderItemsAsync(string amazonOrderId)
        {
            var items = new List<OrderItem>();
            var error = false;

            // A blank or whitespace id returns an empty list with error false, without calling the
            // API.
            if (string.IsNullOrWhiteSpace(amazonOrderId))
                return (items, error);

            var sb = new StringBuilder();
            sb.AppendLine($"Calling Amz API for Order Id:{amazonOrderId}");

            try
            {
                items = await _amazonConnection.Orders.GetOrderItemsAsync(amazonOrderId);
            }
            catch (Exception ex)
            {
                sb.AppendLine(string.Format("Amazon GetOrderItems error: {0}", ex.Message));
                error = true;
            }

            if (items.Any())
            {
                sb.AppendLine($"Items Found:{items.Count}");

                foreach (var item in items)
                {
                    // Missing price or tax objects print as empty values instead of throwing.
                    sb.AppendLine($"ASIN={item.ASIN},Title={item.Title},SKU={item.SellerSKU},Quantity={item.QuantityOrdered},Price={item.ItemPrice?.Amount},Tax={item.ItemTax?.Amount}");
                }
            }

            //log        
            if (debugInfoEnabled)
                await LogMessageAsync(sb.ToString());

            return (items, error);
        }

        #endregion

        #region Utilities

        private async Task LogMessageAsync(string message)
        {
            if (debugInfoEnabled)
                await _zendatraLogger.LogAsync(message);
        }

        #endregion
    }
}
