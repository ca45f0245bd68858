// Stand-in for the FikaAmazonAPI client library and its Selling Partner API server (replaced by a folder).
using FikaAmazonAPI.AmazonSpApiSDK.Models.Token;
using FikaAmazonAPI.Utils;

namespace FikaAmazonAPI.AmazonSpApiSDK.Models.Orders
{
    /// <summary>
    /// Carries only some of the real SP-API Order properties. Members of the real model that are
    /// not listed here do not exist in this stub.
    /// </summary>
    public class Order
    {
        public enum OrderStatusEnum { Pending, Unshipped, PartiallyShipped, Shipped, Canceled, Unfulfillable, InvoiceUnconfirmed, PendingAvailability }
        public string AmazonOrderId { get; set; }
        public string OrderChannel { get; set; }
        public OrderStatusEnum? OrderStatus { get; set; }
        public BuyerInfo BuyerInfo { get; set; }
        public string FulfillmentChannel { get; set; }
        public Money OrderTotal { get; set; }
        public int? NumberOfItemsShipped { get; set; }
        public int? NumberOfItemsUnshipped { get; set; }
        public string PurchaseDate { get; set; }
        public string LastUpdateDate { get; set; }
        public Address ShippingAddress { get; set; }
        public string ShipServiceLevel { get; set; }
        public string ToJson() => SpFolder.ToJson(this);
    }

    public class OrderList : List<Order> { }

    public class BuyerInfo
    {
        public string BuyerName { get; set; }
        public string BuyerEmail { get; set; }
    }

    public class Money
    {
        public string CurrencyCode { get; set; }
        public string Amount { get; set; }
    }

    public class Address
    {
        public string Name { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string District { get; set; }
        public string StateOrRegion { get; set; }
        public string PostalCode { get; set; }
        public string CountryCode { get; set; }
        public string Phone { get; set; }
        public string ToJson() => SpFolder.ToJson(this);
    }

    public class OrderItem
    {
        public string ASIN { get; set; }
        public string SellerSKU { get; set; }
        public string OrderItemId { get; set; }
        public string Title { get; set; }
        public int? QuantityOrdered { get; set; }
        public Money ItemPrice { get; set; }
        public Money ItemTax { get; set; }
        public Money ShippingPrice { get; set; }
        public Money ShippingTax { get; set; }
        public Money ShippingDiscount { get; set; }
        public Money ShippingDiscountTax { get; set; }
        public Money PromotionDiscount { get; set; }
        public Money PromotionDiscountTax { get; set; }
        public TaxCollection TaxCollection { get; set; }
        public string ToJson() => SpFolder.ToJson(this);
    }

    public class TaxCollection
    {
        public enum ModelEnum { MarketplaceFacilitator }
        public ModelEnum? Model { get; set; }
    }
}

namespace FikaAmazonAPI.AmazonSpApiSDK.Models.Feeds
{
    public class FeedStatus
    {
        public bool IsSuccess { get; set; }
        public string FeedDocumentId { get; set; }
        public string FeedSubmissionId { get; set; }
        public string Message { get; set; }
        public FeedDocumentEncryptionDetails? FeedDocumentEncryptionDetails { get; set; }
    }

    public class FeedDocumentEncryptionDetails
    {
        public string FileName { get; set; }
        public FileInfo CompressedDataZipFile { get; set; }
        public FileInfo EncryptedDataFile { get; set; }
    }
}

namespace FikaAmazonAPI.AmazonSpApiSDK.Models.Token
{
    public enum Method { GET, PUT, POST, DELETE }

    public class CreateRestrictedDataTokenRequest
    {
        public List<RestrictedResource> restrictedResources { get; set; }
    }

    public class RestrictedResource
    {
        public string method { get; set; }
        public string path { get; set; }
        public List<string> dataElements { get; set; }
    }
}

namespace FikaAmazonAPI.AmazonSpApiSDK.Models.Exceptions
{
    public class ExceptionResponse
    {
        public int? ResponseCode { get; set; }
        public string Content { get; set; }
    }

    public class AmazonException : Exception
    {
        public AmazonException(string message, ExceptionResponse response = null, Exception inner = null) : base(message, inner) => Response = response;
        public ExceptionResponse Response { get; }
    }
}

namespace FikaAmazonAPI.AmazonSpApiSDK.Services
{
    public static class ApiUrls
    {
        public static class OrdersApiUrls
        {
            public static string Orders => "/orders/v0/orders";
        }
    }
}

namespace FikaAmazonAPI.Search
{
    public class ParameterBased
    {
        public string TestCase { get; set; }
    }
}

namespace FikaAmazonAPI.Parameter.Order
{
    public class ParameterOrderList : Search.ParameterBased
    {
        public DateTime? LastUpdatedAfter { get; set; }
        public bool IsNeedRestrictedDataToken { get; set; }
        public CreateRestrictedDataTokenRequest RestrictedDataTokenRequest { get; set; }
    }
}
