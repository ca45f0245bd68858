/*
 * Carries what is needed to handle one Amazon order: store, customer, order identifiers and total,
 * payment method, the SDK Order object and the plugin settings. CustomValues starts as an empty
 * dictionary, so callers can add entries without a null check.
 */
using FikaAmazonAPI.AmazonSpApiSDK.Models.Orders;
using System;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.AmazonConnector.Domain
{
    public class ProcessAmazonRequest
    {
        public ProcessAmazonRequest()
        {
            this.CustomValues = new Dictionary<string, object>();
        }
        public int StoreId { get; set; }

        public string CustomerEmail { get; set; }

        public int CustomerId { get; set; }

        public Guid OrderGuid { get; set; }

        public decimal OrderTotal { get; set; }

        public string PaymentMethodSystemName { get; set; }

        public string AmazonOrderId { get; set; }

        public Order AmazonOrder { get; set; }

        public AmazonSettings AmazonSettings { get; set; }

        public Dictionary<string, object> CustomValues { get; set; }
    }
}
