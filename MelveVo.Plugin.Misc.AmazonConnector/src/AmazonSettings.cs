/*
 * Holds the plugin's configuration, loaded through nopCommerce's setting service, which can give
 * each store its own values (the shipment consumer loads them by the order's StoreId). Enabled is
 * the master switch read by the price and quantity task and by the shipment consumer. Other flags
 * switch on single behaviours.
 */
using System;
using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.AmazonConnector
{
    public class AmazonSettings : ISettings
    {
        /// <summary>
        /// When false, the scheduled upload and the recording of sent shipments both do nothing.
        /// </summary>
        public bool Enabled { get; set; }
        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
        public string RoleArn { get; set; }
        public string ClientId { get; set; }

        public string Region { get; set; }
        public string ClientSecret { get; set; }
        public string RefreshToken { get; set; }
        public string MarketPlaceIds { get; set; }

        public bool UseSandbox { get; set; }

        /// <summary>
        /// The initialiser gives the same value as the bool default. The two flags start off until
        /// a stored setting turns them on.
        /// </summary>
        public bool AccessPersonallyIdentifiableInformation { get; set; } = false;
        public bool UseOneCustomerForAllOrders { get; set; } = false;

        public NewProductAdjustment NewProduct { get; set; }
        public string VirtualEmailAddress { get; set; }

        /// <summary>
        /// Checked together with Enabled before a sent shipment is recorded; both must be true.
        /// </summary>
        public bool SendTrackNumber { get; set; }

        public bool NotImportProducts { get; set; }      
        public bool showDebugInfo { get; set; }

        public string SerialNumber { get; set; }

        public int Version { get; set; }

        public DateTime LastUpdated { get; set; }

        public int PriceMarkup { get; set; }
        public bool UploadPrice { get; set; }
        public bool UploadStockQuantity { get; set; }
        public ProductKey ProductKey { get; set; }
    }
}
