/*
 * Builds a tab-delimited fulfillment flat file from a store's pending Amazon shipment records and
 * uploads it as a feed, then removes the pending records that are finished. After the settings
 * checks, the pending records from the connector service are matched to shop shipments. Each
 * shipment with a ship date, a tracking number, an order in this store and an Amazon order note
 * becomes one row, and its order is collected. After a successful upload, those orders get a note
 * and pending records are deleted, except ones still waiting for shipping data or belonging to
 * another store.
 */
using FikaAmazonAPI.Utils;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;


namespace MelveVo.Plugin.Misc.AmazonConnector.Services
{
    public partial class AmazonProcessingService : IAmazonProcessingService
    {
        /// <summary>
        /// Returns false only for a null store or a failed upload, and true for every skip path.
        /// </summary>
        public async Task<bool> InsertTracksAndSendAmazonServiceAsync(Store store)
        {
            if (store == null)
                return false;

            var amazonSettings = await _settingService.LoadSettingAsync<AmazonSettings>(store.Id);
            // A false result here ends the run with true, so it counts as nothing to do rather
            // than a failure.
            if (!GetAmazonSettings(amazonSettings))
                return true;

            if (!amazonSettings.SendTrackNumber)
                return true;

            var amazonShipments = await _amazonConnectorService.GetAmazonShipmentsAsync();
            if (!amazonShipments.Any())
                return true;


            var shipmentIds = amazonShipments
                .Select(s => s.ShipmentId)
                .ToArray();

            var currentTime = DateTime.UtcNow;
            
            // Days counts whole days only, so 80.9 days gives 80 and keeps the value, while 81
            // days, or a future LastUpdated, resets it to now.
            var daysDifference = (currentTime - amazonSettings.LastUpdated).Days;

            if (daysDifference is < 0 or > 80)
                amazonSettings.LastUpdated = currentTime;

            if (debugInfoEnabled)
            {
                await _logger.InsertLogAsync(LogLevel.Information, $"InsertTracks storeId:{store.Id} lastupdated:{amazonSettings.LastUpdated} shipmentIds:{string.Join(",", shipmentIds)}");
            }

            var shipments = await _shipmentService.GetShipmentsByIdsAsync(shipmentIds);
            // None of the referenced shipments exist, so every pending record is deleted because
            // none can ever produce a row.
            if (shipments.Count == 0)
            {
                if (debugInfoEnabled)
                {
                    await _logger.InsertLogAsync(LogLevel.Information, "Not found shipments to process!");
                }

                foreach (var shipment in amazonShipments)
                {
                    await _amazonConnectorService.DeleteAmazonShipmentAsync(shipment);
                }

                return true;
            }

            string delimiter = "\t";

            var flatfilesource = new StringBuilder();
            // The column order must match the order of arguments in the row format below.
            flatfilesource.AppendLine(string.Join(delimiter, new[] { "order-id", "ship-date", "carrier-code", "carrier-name", "tracking-number", "ship-method" }));

            List<Order> fileOrders = new List<Order>();
            foreach (var shipment in shipments)
            {
                // Shipments without a ship date or tracking number add no row, and the cleanup
                // loop decides whether their records stay pending.
                if (shipment.ShippedDateUtc == null || string.IsNullOrWhiteSpace(shipment.TrackingNumber))
                    continue;

                var order = await _orderService.GetOrderByIdAsync(shipment.OrderId);
                if (order == null || order.StoreId != store.Id || string.IsNullOrWhiteSpace(order.ShippingRateComputationMethodSystemName))
                    continue;

                var orderNotes = await _orderService.GetOrderNotesByOrderIdAsync(order.Id, false);
                var orderNote = orderNotes.FirstOrDefault(n => n.Note.StartsWith(AmazonOrderNotePrefix));
                if (orderNote == null)
                    continue;

                // The Amazon order id is the rest of the first note that starts with the prefix. A
                // note holding only the prefix is skipped.
                var amazonOrderId = orderNote.Note[AmazonOrderNotePrefix.Length..];
                if (string.IsNullOrWhiteSpace(amazonOrderId))
                    continue;

                // The checks run in sequence and the last match wins, so a system name containing
                // both "ups" and "fedex" gives FedEx.
                var carrierCode = "OTHER";
                if (order.ShippingRateComputationMethodSystemName.ToLower().Contains("ups"))
                    carrierCode = "United Parcel Service";
                if (order.ShippingRateComputationMethodSystemName.ToLower().Contains("usps"))
                    carrierCode = "United States Postal Services";
                if (order.ShippingRateComputationMethodSystemName.ToLower().Contains("discounting"))
                    carrierCode = "United States Postal Services";
                if (order.ShippingRateComputationMethodSystemName.ToLower().Contains("Expeditors".ToLower()))
                    carrierCode = "Expeditors";
                if (order.ShippingRateComputationMethodSystemName.ToLower().Contains("Fedex".ToLower()))
                    carrierCode = "FedEx";
                if (order.ShippingRateComputationMethodSystemName.ToLower().Contains("Purolator".ToLower()))
                    carrierCode = "Purolator";
                if (order.ShippingRateComputationMethodSystemName.ToLower().Contains("DHL".ToLower()))
                    carrierCode = "DHL";
                if (order.ShippingRateComputationMethodSystemName.ToLower().Contains("CanadaPost".ToLower()))
                    carrierCode = "CanadaPost";

                // For an unmatched method, the raw system name becomes the carrier name.
                var carrierName = carrierCode.Equals("OTHER")
                    ? order.ShippingRateComputationMethodSystemName
                    : carrierCode;

                var shippingMethod = order.ShippingMethod;


                // Index 0 is the delimiter placed between the six columns. The ship date uses day,
                // abbreviated month and two-digit year.
                flatfilesource.AppendLine(string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}", delimiter, amazonOrderId, shipment.ShippedDateUtc.Value.ToString("d-MMM-yy"), carrierCode, carrierName, shipment.TrackingNumber, shippingMethod));
                // An order with several shipments gets one row per shipment but is added only
                // once, so it gets one note.
                if (!fileOrders.Exists(x => x.Id == order.Id))
                    fileOrders.Add(order);
            }

            if (debugInfoEnabled)
            {
                await _logger.InsertLogAsync(LogLevel.Information, flatfilesource.ToString());
            }

            // With no rows there is no upload, and all pending records are kept for the next run.
            if (fileOrders.Count == 0)
                return true;

            _amazonConnection = GetAmazonConnection(amazonSettings);
            // On failure, the method returns before any notes or deletions, so every record is
            // retried later.
            if (!await UploadShipmentStatusAsync(flatfilesource.ToString(), FikaAmazonAPI.Utils.Constants.FeedType.POST_FLAT_FILE_FULFILLMENT_DATA, store))
                return false;

            foreach (var order in fileOrders)
            {
                await _orderService.InsertOrderNoteAsync(new OrderNote
                {
                    OrderId = order.Id,
                    Note = "Tracking number is sent to Amazon!",
                    DisplayToCustomer = false,
                    CreatedOnUtc = DateTime.UtcNow
                });
            }

            foreach (var amazonShipment in amazonShipments)
            {
                var shipment = shipments.FirstOrDefault(es => es.Id == amazonShipment.ShipmentId);
                // A record is kept while its shipment is under 10 days old and still lacks a ship
                // date or tracking number. After 10 days it is deleted even if it was never sent.
                if (shipment != null
                    && shipment.CreatedOnUtc.AddDays(10) > DateTime.UtcNow
                    && (shipment.ShippedDateUtc == null || string.IsNullOrWhiteSpace(shipment.TrackingNumber)))
                    continue;
                // Records whose order belongs to another store are kept. If the order is missing,
                // the pattern fails and the record is deleted, as are records skipped earlier for
                // a missing Amazon note.
                if (shipment != null && (await _orderService.GetOrderByIdAsync(shipment.OrderId))?.StoreId is int storeId && storeId != store.Id)
                    continue;
                await _amazonConnectorService.DeleteAmazonShipmentAsync(amazonShipment);
            }

            return true;
        }
    }
}
