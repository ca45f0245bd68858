// Stand-in for the nopCommerce host: the entities, enums and settings the plugin uses, with the members it uses.
using LinqToDB.Mapping;
using Nop.Core.Configuration;

namespace Nop.Core
{
    public abstract class BaseEntity
    {
        /// <summary>
        /// In this stub, linq2db attributes on Id mark it as an identity primary key. nopCommerce's
        /// BaseEntity carries no mapping attributes and gets its key from its own mapping and
        /// migrations.
        /// </summary>
        [PrimaryKey, Identity]
        public int Id { get; set; }
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings { }
}

namespace Nop.Core.Domain.Catalog
{
    public enum ProductType { SimpleProduct = 5, GroupedProduct = 10 }
    public enum LowStockActivity { Nothing = 0, DisableBuyButton = 1, Unpublish = 2 }
    public enum ManageInventoryMethod { DontManageStock = 0, ManageStock = 1, ManageStockByAttributes = 2 }

    public class Product : BaseEntity
    {
        public ProductType ProductType { get; set; } = ProductType.SimpleProduct;
        public string Name { get; set; }
        public string Sku { get; set; }
        public string ManufacturerPartNumber { get; set; }
        public string Gtin { get; set; }
        public decimal Price { get; set; }
        public decimal ProductCost { get; set; }
        public decimal Weight { get; set; }
        public int StockQuantity { get; set; }
        public ManageInventoryMethod ManageInventoryMethod { get; set; }
        public LowStockActivity LowStockActivity { get; set; }
        public bool IsShipEnabled { get; set; }
        public bool Published { get; set; }
        public bool Deleted { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime UpdatedOnUtc { get; set; }
    }

    public class ProductAttributeCombination : BaseEntity
    {
        public int ProductId { get; set; }
        public string AttributesXml { get; set; }
        public string Sku { get; set; }
        public string ManufacturerPartNumber { get; set; }
        public string Gtin { get; set; }
    }
}

namespace Nop.Core.Domain.Cms
{
    public class WidgetSettings : ISettings
    {
        public List<string> ActiveWidgetSystemNames { get; set; } = new();
    }
}

namespace Nop.Core.Domain.Common
{
    public class Address : BaseEntity
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public int? CountryId { get; set; }
        public int? StateProvinceId { get; set; }
        public string City { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string ZipPostalCode { get; set; }
        public string PhoneNumber { get; set; }
    }

    public class AddressSettings : ISettings
    {
        public bool StreetAddress2Enabled { get; set; } = true;
    }

    public class GenericAttribute : BaseEntity
    {
        public int EntityId { get; set; }
        public string KeyGroup { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
        public DateTime? CreatedOrUpdatedDateUTC { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    public enum PasswordFormat { Clear = 0, Hashed = 1, Encrypted = 2 }

    public class Customer : BaseEntity
    {
        public Guid CustomerGuid { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string AdminComment { get; set; }
        public bool IsTaxExempt { get; set; }
        public int VendorId { get; set; }
        public bool Active { get; set; }
        public bool Deleted { get; set; }
        public bool IsSystemAccount { get; set; }
        public string LastIpAddress { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime LastActivityDateUtc { get; set; }
        public int RegisteredInStoreId { get; set; }
        /// <summary>Marks a customer made for Amazon guest orders (used by the plugin's older import path).</summary>
        public bool AmazonGuestCustomer { get; set; }
    }

    public class CustomerRole : BaseEntity
    {
        public string Name { get; set; }
        public bool Active { get; set; }
        public bool IsSystemRole { get; set; }
        public string SystemName { get; set; }
    }

    public class CustomerCustomerRoleMapping : BaseEntity
    {
        public int CustomerId { get; set; }
        public int CustomerRoleId { get; set; }
    }

    public class CustomerPassword : BaseEntity
    {
        public int CustomerId { get; set; }
        public string Password { get; set; }
        public PasswordFormat PasswordFormat { get; set; }
        public string PasswordSalt { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class CustomerSettings : ISettings
    {
        public bool CompanyEnabled { get; set; }
        public bool CompanyRequired { get; set; }
        public PasswordFormat DefaultPasswordFormat { get; set; } = PasswordFormat.Hashed;
        public string HashedPasswordFormat { get; set; } = "SHA512";
        public string NotificationFromAddress { get; set; }
    }

    public static class NopCustomerDefaults
    {
        public static string RegisteredRoleName => "Registered";
        public static string GuestsRoleName => "Guests";
        public static string CompanyAttribute => "Company";
    }

    public class CustomerRegistrationResult
    {
        /// <summary>
        /// Unlike nopCommerce's class, this stub has no Success property, so callers have to test
        /// Errors for emptiness themselves.
        /// </summary>
        public IList<string> Errors { get; } = new List<string>();
        public void AddError(string error) => Errors.Add(error);
    }
}

namespace Nop.Core.Domain.Directory
{
    public class Country : BaseEntity
    {
        public string Name { get; set; }
        public string TwoLetterIsoCode { get; set; }
    }

    public class StateProvince : BaseEntity
    {
        public int CountryId { get; set; }
        public string Name { get; set; }
        public string Abbreviation { get; set; }
        /// <summary>
        /// Published starts as true in this stub, whereas nopCommerce's entity leaves it false
        /// until it is set.
        /// </summary>
        public bool Published { get; set; } = true;
    }

    public class Currency : BaseEntity
    {
        public string Name { get; set; }
        public string CurrencyCode { get; set; }
        public decimal Rate { get; set; }
        /// <summary>
        /// Published starts as true in this stub, whereas nopCommerce's entity leaves it false
        /// until it is set.
        /// </summary>
        public bool Published { get; set; } = true;
    }

    public class CurrencySettings : ISettings
    {
        public int PrimaryStoreCurrencyId { get; set; }
    }
}

namespace Nop.Core.Domain.Localization
{
    public class Language : BaseEntity
    {
        public string Name { get; set; }
        public string LanguageCulture { get; set; }
        /// <summary>
        /// Published starts as true in this stub, whereas nopCommerce's entity leaves it false
        /// until it is set.
        /// </summary>
        public bool Published { get; set; } = true;
    }

    public class LocaleStringResource : BaseEntity
    {
        public int LanguageId { get; set; }
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
    }
}

namespace Nop.Core.Domain.Logging
{
    public enum LogLevel { Debug = 10, Information = 20, Warning = 30, Error = 40, Fatal = 50 }

    public class Log : BaseEntity
    {
        public LogLevel LogLevel { get; set; }
        public string ShortMessage { get; set; }
        public string FullMessage { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Orders
{
    using Nop.Core.Domain.Payments;
    using Nop.Core.Domain.Shipping;
    using Nop.Core.Domain.Tax;

    public enum OrderStatus { Pending = 10, Processing = 20, Complete = 30, Cancelled = 40 }

    public class Order : BaseEntity
    {
        public Guid OrderGuid { get; set; }
        public string CustomOrderNumber { get; set; }
        public int StoreId { get; set; }
        public int CustomerId { get; set; }
        public int BillingAddressId { get; set; }
        public int? ShippingAddressId { get; set; }
        public bool PickupInStore { get; set; }
        public OrderStatus OrderStatus { get; set; }
        public ShippingStatus ShippingStatus { get; set; }
        public PaymentStatus PaymentStatus { get; set; }
        public string PaymentMethodSystemName { get; set; }
        public string CustomerCurrencyCode { get; set; }
        public decimal CurrencyRate { get; set; }
        public TaxDisplayType CustomerTaxDisplayType { get; set; }
        public string VatNumber { get; set; }
        public decimal OrderSubtotalInclTax { get; set; }
        public decimal OrderSubtotalExclTax { get; set; }
        public decimal OrderSubTotalDiscountInclTax { get; set; }
        public decimal OrderSubTotalDiscountExclTax { get; set; }
        public decimal OrderShippingInclTax { get; set; }
        public decimal OrderShippingExclTax { get; set; }
        public decimal PaymentMethodAdditionalFeeInclTax { get; set; }
        public decimal PaymentMethodAdditionalFeeExclTax { get; set; }
        public string TaxRates { get; set; }
        public decimal OrderTax { get; set; }
        public decimal OrderDiscount { get; set; }
        public decimal OrderTotal { get; set; }
        public decimal RefundedAmount { get; set; }
        public string CheckoutAttributeDescription { get; set; }
        public string CheckoutAttributesXml { get; set; }
        public int CustomerLanguageId { get; set; }
        public int AffiliateId { get; set; }
        public string CustomerIp { get; set; }
        public bool AllowStoringCreditCardNumber { get; set; }
        public string CardType { get; set; }
        public string CardName { get; set; }
        public string CardNumber { get; set; }
        public string MaskedCreditCardNumber { get; set; }
        public string CardCvv2 { get; set; }
        public string CardExpirationMonth { get; set; }
        public string CardExpirationYear { get; set; }
        public DateTime? PaidDateUtc { get; set; }
        public string ShippingMethod { get; set; }
        public string ShippingRateComputationMethodSystemName { get; set; }
        public string CustomValuesXml { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        /// <summary>Fields the plugin's older retry/cleanup path reads and writes.</summary>
        public string AmazonOrderId { get; set; }
        public string AmazonOrderStatus { get; set; }
        public OrderStatus CustomerOrderStatus { get; set; }
        [NotColumn]
        public IList<OrderNote> OrderNotes { get; set; } = new List<OrderNote>();
    }

    public class OrderItem : BaseEntity
    {
        public Guid OrderItemGuid { get; set; }
        public int OrderId { get; set; }
        public int ProductId { get; set; }
        public int Quantity { get; set; }
        public decimal UnitPriceInclTax { get; set; }
        public decimal UnitPriceExclTax { get; set; }
        public decimal PriceInclTax { get; set; }
        public decimal PriceExclTax { get; set; }
        public decimal DiscountAmountInclTax { get; set; }
        public decimal DiscountAmountExclTax { get; set; }
        public decimal OriginalProductCost { get; set; }
        public string AttributeDescription { get; set; }
        public string AttributesXml { get; set; }
        public int DownloadCount { get; set; }
        public bool IsDownloadActivated { get; set; }
        public int? LicenseDownloadId { get; set; }
        public decimal? ItemWeight { get; set; }
        public DateTime? RentalStartDateUtc { get; set; }
        public DateTime? RentalEndDateUtc { get; set; }
    }

    public class OrderNote : BaseEntity
    {
        public int OrderId { get; set; }
        public string Note { get; set; }
        public int DownloadId { get; set; }
        public bool DisplayToCustomer { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Payments
{
    public enum PaymentStatus { Pending = 10, Authorized = 20, Paid = 30, PartiallyRefunded = 35, Refunded = 40, Voided = 50 }
}

namespace Nop.Core.Domain.ScheduleTasks
{
    public class ScheduleTask : BaseEntity
    {
        public string Name { get; set; }
        public int Seconds { get; set; }
        public string Type { get; set; }
        public bool Enabled { get; set; }
        public bool StopOnError { get; set; }
        public DateTime? LastStartUtc { get; set; }
        public DateTime? LastEndUtc { get; set; }
        public DateTime? LastSuccessUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Shipping
{
    public enum ShippingStatus { ShippingNotRequired = 10, NotYetShipped = 20, PartiallyShipped = 25, Shipped = 30, Delivered = 40 }

    public class Shipment : BaseEntity
    {
        public int OrderId { get; set; }
        public string TrackingNumber { get; set; }
        public DateTime? ShippedDateUtc { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}

namespace Nop.Core.Domain.Tax
{
    public enum TaxDisplayType { IncludingTax = 0, ExcludingTax = 10 }

    public class TaxSettings : ISettings
    {
        public TaxDisplayType TaxDisplayType { get; set; }
    }
}

namespace Nop.Core.Domain.Configuration
{
    public class Setting : BaseEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}
