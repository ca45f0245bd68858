/*
 * Reads and updates a nopCommerce store's Amazon-linked orders, customers and products through the
 * Selling Partner API: it maps Amazon order statuses onto nop orders, retries pending imports,
 * cancels stale pending Amazon orders, uploads queued price and stock changes, and clears
 * addresses of orders listed for PII removal. Store-level work loads AmazonSettings for that store
 * and checks them with GetAmazonSettings before it builds an AmazonConnection into the shared
 * _amazonConnection field. The feed upload helpers read that field afterwards, so a connection
 * must be built before any feed is sent. Debug output goes through DebugInfoLog only when
 * showDebugInfo was on when the service was built. The money helpers split Amazon amounts into
 * tax-inclusive and tax-exclusive pairs, depending on whether the marketplace collected the tax.
 */
using FikaAmazonAPI;
using FikaAmazonAPI.AmazonSpApiSDK.Models.Orders;
using FikaAmazonAPI.Utils;
using MelveVo.Plugin.Misc.AmazonConnector.Constants;
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using MelveVo.Plugin.Misc.AmazonConnector.Logger;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Stores;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AmazonOrder = FikaAmazonAPI.AmazonSpApiSDK.Models.Orders.Order;
using AmazonOrderStatus = FikaAmazonAPI.AmazonSpApiSDK.Models.Orders.Order.OrderStatusEnum;
using AmazonOrderItem = FikaAmazonAPI.AmazonSpApiSDK.Models.Orders.OrderItem;

namespace MelveVo.Plugin.Misc.AmazonConnector.Services
{
    public partial class AmazonProcessingService : IAmazonProcessingService
    {
        #region Const

        /// <summary>
        /// RetryProcessingAsync looks for this text in order notes; a pending Amazon order with a
        /// note that contains it is picked up for retry.
        /// </summary>
        const string AmazonRetryQueueName = "ShippingEasy.Queue";
        const int PiiRetentionDays = 7;
        /// <summary>
        /// Age limit used by ClearOldOrdersAsync: pending Amazon orders created before UtcNow minus
        /// this many days are cancelled.
        /// </summary>
        const int ErrorCleanUpDays = 30;
        const string AmazonOrderNotePrefix = "Amazon Order ID: ";
        const string CAPTURE_ORDER_ATTRIBUTE_NAME = "AmazonConnector.CaptureOrder";
        const string AMAZON_PAYMENT_METHOD = "Amazon";

        // Price/quantity flat file: two descriptor lines, the column header, then one tab-delimited row per product.
        const string EncodingType = "Encoding=UTF-8";
        /// <summary>
        /// Second descriptor line of the price/quantity flat file; the upload writes it after the
        /// encoding line and before the column header.
        /// </summary>
        const string MessageType = "TemplateType=PriceInventory";
        /// <summary>
        /// Tab-separated column header; each data row must follow this sku, price, quantity order.
        /// </summary>
        const string Header = "sku\tprice\tquantity";
        /// <summary>
        /// Formatted with the arguments (newline, sku, price, quantity), so index 0 is never
        /// placed. With sku ABC, price 12.50 and stock upload off, the row is ABC, tab, 12.50, tab,
        /// and then nothing, which leaves the quantity column empty.
        /// </summary>
        const string PriceInventoryTemplate = "{1}\t{2}\t{3}";

        #endregion

        #region Fields

        private readonly IRepository<OrderNote> _orderNoteRepository;
        private readonly ISettingService _settingService;
        private readonly IOrderService _orderService;
        private readonly IShipmentService _shipmentService;
        private readonly IProductService _productService;
        private readonly IProductAttributeService _productAttributeService;
        private readonly IProductAttributeFormatter _productAttributeFormatter;
        private readonly IAddressService _addressService;
        private readonly ICountryService _countryService;
        private readonly IStateProvinceService _stateProvinceService;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly ICustomerService _customerService;
        private readonly IStoreService _storeService;
        private readonly ILanguageService _languageService;
        private readonly ILocalizationService _localizationService;
        private readonly IEncryptionService _encryptionService;
        private readonly ICurrencyService _currencyService;
        private readonly IAmazonConnectorService _amazonConnectorService;
        private readonly CustomerSettings _customerSettings;
        private readonly AddressSettings _addressSettings;
        private readonly CurrencySettings _currencySettings;
        private readonly TaxSettings _taxSettings;
        private readonly ICustomNumberFormatter _customNumberFormatter;
        private readonly INopFileProvider _fileProvider;
        private readonly IEventPublisher _eventPublisher;
        private readonly ILogger _logger;
        /// <summary>
        /// Copied from showDebugInfo of the settings injected at construction; per-store settings
        /// loaded later do not change it for this instance.
        /// </summary>
        private bool debugInfoEnabled = false;
        private readonly ZENDATRALogger _zendatraLogger;
        private readonly bool _isMeeloAddressPluginInstalled;
        /// <summary>
        /// Replaced by GetOrderAsync and by the price upload each time they run.
        /// UploadShipmentStatusAsync reads it, so one of those must have set it for the right store
        /// first.
        /// </summary>
        private AmazonConnection _amazonConnection;

        #endregion

        #region Ctor

        public AmazonProcessingService(IRepository<OrderNote> orderNoteRepository,
                                        ISettingService settingService,
                                        IOrderService orderService,
                                        IShipmentService shipmentService,
                                        IProductService productService,
                                        IProductAttributeService productAttributeService,
                                        IProductAttributeFormatter productAttributeFormatter,
                                        IAddressService addressService,
                                        ICountryService countryService,
                                        IStateProvinceService stateProvinceService,
                                        IGenericAttributeService genericAttributeService,
                                        ICustomerService customerService,
                                        IStoreService storeService,
                                        ILanguageService languageService,
                                        ILocalizationService localizationService,
                                        IEncryptionService encryptionService,
                                        ICurrencyService currencyService,
                                        IAmazonConnectorService amazonConnectorService,
                                        CustomerSettings customerSettings,
                                        AddressSettings addressSettings,
                                        CurrencySettings currencySettings,
                                        TaxSettings taxSettings,
                                        ICustomNumberFormatter customNumberFormatter,
                                        INopFileProvider fileProvider,
                                        IEventPublisher eventPublisher,
                                        ILogger logger,
                                        IPluginService pluginService,
                                        AmazonSettings amazonSettings)
        {
            _orderNoteRepository = orderNoteRepository;
            _settingService = settingService;
            _orderService = orderService;
            _shipmentService = shipmentService;
            _productService = productService;
            _productAttributeService = productAttributeService;
            _productAttributeFormatter = productAttributeFormatter;
            _addressService = addressService;
            _countryService = countryService;
            _stateProvinceService = stateProvinceService;
            _genericAttributeService = genericAttributeService;
            _customerService = customerService;
            _storeService = storeService;
            _languageService = languageService;
            _localizationService = localizationService;
            _encryptionService = encryptionService;
            _currencyService = currencyService;
            _amazonConnectorService = amazonConnectorService;
            _customerSettings = customerSettings;
            _addressSettings = addressSettings;
            _currencySettings = currencySettings;
            _taxSettings = taxSettings;
            _customNumberFormatter = customNumberFormatter;
            _fileProvider = fileProvider;
            _eventPublisher = eventPublisher;
            _logger = logger;

            // The lookup is resolved synchronously and only once, when the service is built, so
            // the flag does not follow plugin installs or removals made while this instance is
            // alive.
            if (pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>("MeeloAddressVerification").Result != null)
            {
                _isMeeloAddressPluginInstalled = true;
            }
            else
            {
                _isMeeloAddressPluginInstalled = false;
            }
            // Sets the debug flag before the logger below is created, so both use the same value.
            debugInfoEnabled = amazonSettings.showDebugInfo;

            _zendatraLogger = new ZENDATRALogger(debugInfoEnabled);
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Does nothing unless a customer with the fixed email written in this method exists, so
        /// debug calls have no effect on installs without that account.
        /// </summary>
        async Task DebugInfoLog(string message)
        {
            var myEmail = "developer@support.example";
            var customer = await _customerService.GetCustomerByEmailAsync(myEmail);
            if (customer != null)
            {
                var fromAddress = "do-not-reply@support.example";
                // A configured notification sender replaces the fallback sender; an empty setting
                // keeps the fallback.
                if (!string.IsNullOrEmpty(_customerSettings.NotificationFromAddress))
                {
                    fromAddress = _customerSettings.NotificationFromAddress;
                }

                // Percent-encodes the text, then turns encoded line feeds back into HTML breaks;
                // for example "a\nb" becomes "a<br />b<br />" followed by the encoded marker.
                var debugMessage = Uri.EscapeDataString($"{message}\n##ZENDATRA##").Replace("%0A", "<br />");

                var note = new OrderNote()
                {
                    DisplayToCustomer = false,
                    Note = "",
                    DownloadId = 0,
                    CreatedOnUtc = DateTime.UtcNow
                };

                await _orderNoteRepository.UpdateAsync(note);
            }
        }

        /// <summary>
        /// Returns true only when the integration is enabled and all six credentials (access key,
        /// secret key, role ARN, client id, client secret, refresh token) are non-blank. Callers
        /// use false to skip the store or to return an empty result.
        /// </summary>
        private bool GetAmazonSettings(AmazonSettings amazonSettings)
        {
            if (amazonSettings.Enabled == false)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(amazonSettings.AccessKey)
                || string.IsNullOrWhiteSpace(amazonSettings.SecretKey)
                || string.IsNullOrWhiteSpace(amazonSettings.RoleArn)
                || string.IsNullOrWhiteSpace(amazonSettings.ClientId)
                || string.IsNullOrWhiteSpace(amazonSettings.ClientSecret)
                || string.IsNullOrWhiteSpace(amazonSettings.RefreshToken))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a new connection from the store's credentials on every call. The marketplace is
        /// looked up from MarketPlaceIds, and UseSandbox chooses the sandbox or the production
        /// endpoint.
        /// </summary>
        private AmazonConnection GetAmazonConnection(AmazonSettings amazonSettings)
        {
            var amazonCredential = new AmazonCredential
            {
                AccessKey = amazonSettings.AccessKey,
                SecretKey = amazonSettings.SecretKey,
                RoleArn = amazonSettings.RoleArn,

                ClientId = amazonSettings.ClientId,
                ClientSecret = amazonSettings.ClientSecret,
                RefreshToken = amazonSettings.RefreshToken,

                MarketPlace = MarketPlace.GetMarketPlaceByID(amazonSettings.MarketPlaceIds),
                Environment = amazonSettings.UseSandbox
                ? FikaAmazonAPI.Utils.Constants.Environments.Sandbox : FikaAmazonAPI.Utils.Constants.Environments.Production
            };

            return new AmazonConnection(amazonCredential);
        }

        /// <summary>
        /// Sends one flat-file feed over the current _amazonConnection and reports the upload's
        /// IsSuccess. The store is used only in the debug text.
        /// </summary>
        private async Task<bool> UploadShipmentStatusAsync(string flatfilesource, FikaAmazonAPI.Utils.Constants.FeedType feedType, Store store)
        {
            List<string> submissionIds = null;
            // Only shipment confirmation feeds pass the site list; every other feed type passes
            // null.
            if (feedType == FikaAmazonAPI.Utils.Constants.FeedType.FEED_TYPE_SHIP_CONF)
            {
                submissionIds = await _amazonConnectorService.GetAmazonSitesAsync();
            }

            // Feed documents are created only against production; in the sandbox the upload is
            // told not to create one.
            bool isProductionEnvironment = _amazonConnection.Environment switch
            {
                FikaAmazonAPI.Utils.Constants.Environments.Production => true,
                _ => false,
            };

            var status = await _amazonConnection.UploadFeedAsync(
                flatfilesource,
                feedType,
                submissionIds,
                canCreateFeedDocument: isProductionEnvironment);

            // The detailed debug entry is written only when a feed document id came back; the
            // null-conditional reads allow missing encryption details.
            if (!string.IsNullOrEmpty(status.FeedDocumentId) && debugInfoEnabled)
            {
                await DebugInfoLog($"[Update Shipment][{store.Name}]\nFeedSubmissionId#{status.FeedSubmissionId}\nResult: { status.Message}\nFeedDocumentID: { status.FeedDocumentId}\n#TemplatePath: {status.FeedDocumentEncryptionDetails?.FileName}\n#Zip Path: {status.FeedDocumentEncryptionDetails?.CompressedDataZipFile.FullName}\n#EncryptedData Path: {status.FeedDocumentEncryptionDetails?.EncryptedDataFile.FullName} ");
            }

            return status.IsSuccess;
        }

        /// <summary>
        /// Cancels pending Amazon orders older than ErrorCleanUpDays, in repeated passes, and adds
        /// a note to each. Returns false if anything throws.
        /// </summary>
        private async Task<bool> ClearOldOrdersAsync(Store store)
        {
            if (debugInfoEnabled)
            {
                await DebugInfoLog(string.Format("Starting to Clear Old Orders for {0}", store.Name));
            }

            var bulkEndDate = DateTime.UtcNow.AddDays(-ErrorCleanUpDays);
            var userMessage = "Set by Amazon Connector Cache Cleanup - Over 30 days old.";

            try
            {
                // Ends only when a pass finds no orders. Each order handled in a pass gets the
                // CANCELLED marker, and GetOrdersAsync excludes that marker, so the order is not
                // returned again.
                while (true)
                {
                    var orders = await GetOrdersAsync(store, (int)OrderStatus.Pending, bulkEndDate, true);

                    // A null result and an empty list both end the loop.
                    if (orders?.Count == 0 || orders == null)
                    {
                        break;
                    }

                    if (debugInfoEnabled)
                    {
                        await DebugInfoLog(string.Format("Clear Old Orders for {0} Found: {1}", store.Name, orders.Count));
                    }

                    foreach (var o in orders)
                    {
                        var order = await _orderService.GetOrderByIdAsync(o.OrderId);

                        if (order == null)
                        {
                            continue;
                        }

                        // The internal marker is what removes the order from the next pass. The
                        // other fields set the visible state to cancelled, voided and not shipped.
                        order.AmazonOrderStatus = Constants.InternalOrderStatus.CANCELLED;
                        order.CustomerOrderStatus = OrderStatus.Cancelled;
                        order.PaymentStatus = PaymentStatus.Voided;
                        order.ShippingStatus = ShippingStatus.NotYetShipped;

                        await _orderService.UpdateOrderAsync(order);

                        bool needToSaveOrder = false;
                        // If inserting the note throws, a second note with a re-save hint is
                        // inserted and the order is updated again. An exception from that second
                        // insert leaves the loop through the outer catch.
                        try
                        {
                            var orderNote = new OrderNote();

                            orderNote.OrderId = order.Id;
                            orderNote.Note = userMessage;

                            orderNote.DisplayToCustomer = false;
                            orderNote.CreatedOnUtc = DateTime.UtcNow;

                            await _orderService.InsertOrderNoteAsync(orderNote);
                        }
                        catch (Exception ex)
                        {
                            needToSaveOrder = true;

                            var orderNote = new OrderNote
                            {
                                OrderId = order.Id,
                                Note = $"{userMessage} <br/> <br/><small><b><i>Order notes failed to update, this is<br/>likely due to text encoding.<br/> Please save the order again.</b></i></small>",
                                DisplayToCustomer = false,
                                CreatedOnUtc = DateTime.UtcNow
                            };
                            await _orderService.InsertOrderNoteAsync(orderNote);
                        }

                        if (needToSaveOrder)
                        {
                            await _orderService.UpdateOrderAsync(order);
                        }
                    }

                    if (debugInfoEnabled)
                    {
                        await DebugInfoLog("Completed Clear Old Orders");
                    }

                }

                return true;
            }
            catch (Exception ex)
            {
                await DebugInfoLog($"Error: {ex.Message}\n{ex.StackTrace}");
                return false;
            }
        }

        /// <summary>
        /// Finds the customer by email or creates one, and flags the customer as an Amazon guest
        /// either way. The created customer uses the email as username and the loopback address as
        /// last IP.
        /// </summary>
        private async Task<Customer> RegisterGuestCustomerAsync(string email, int storeId)
        {
            var customer = await _customerService.GetCustomerByEmailAsync(email);

            var isCompanyEnabled = _customerSettings.CompanyEnabled;
            var isCompanyRequired = _customerSettings.CompanyRequired;

            // An existing customer is reused; it is saved again only when the guest flag has to be
            // turned on.
            if (customer != null)
            {
                if (customer.AmazonGuestCustomer == false)
                {
                    customer.AmazonGuestCustomer = true;
                    await _customerService.UpdateCustomerAsync(customer);
                }
                return customer;
            }

            var password = DateTime.Now.ToString();

            customer = new Customer()
            {
                Active = true,
                Deleted = false,

                IsSystemAccount = false,

                CreatedOnUtc = DateTime.UtcNow,
                RegisteredInStoreId = storeId,
                LastActivityDateUtc = DateTime.UtcNow,
                LastIpAddress = IPAddress.Loopback.ToString(),

                Email = email,
                Username = email,
                AmazonGuestCustomer = true,
                IsTaxExempt = false,
                VendorId = 0
            };

            await _customerService.InsertCustomerAsync(customer);

            // Removes every role mapping the new customer has, then maps the Guests role, so the
            // customer ends with that single role.
            foreach (var customerRole in await _customerService.GetCustomerRolesAsync(customer))
            {
                await _customerService.RemoveCustomerRoleMappingAsync(customer, await _customerService.GetCustomerRoleBySystemNameAsync(customerRole.SystemName));
            }

            var customerRegistrationRole = (await _customerService.GetAllCustomerRolesAsync()).FirstOrDefault(cr => cr.SystemName == NopCustomerDefaults.GuestsRoleName);
            await _customerService.AddCustomerRoleMappingAsync(new CustomerCustomerRoleMapping() { CustomerId = customer.Id, CustomerRoleId = customerRegistrationRole.Id });

            var result = new CustomerRegistrationResult();

            // Errors from writing the company attribute or updating the customer are collected and
            // not rethrown, so the customer is returned even when that step fails.
            try
            {
                await _genericAttributeService.InsertAttributeAsync(new GenericAttribute
                {
                    EntityId = customer.Id,
                    Key = NopCustomerDefaults.CompanyAttribute,
                    KeyGroup = nameof(Customer),
                    Value = "Amazon Guest",
                    CreatedOrUpdatedDateUTC = DateTime.UtcNow,
                });

                if (customer.Username != null)
                {
                    customer.Username = email;
                }
                await _customerService.UpdateCustomerAsync(customer);

            }
            catch (Exception exc)
            {
                result.AddError(exc.Message);
            }

            return customer;
        }

        /// <summary>
        /// Only non-deleted simple products count as a match; null, deleted and grouped products
        /// are rejected.
        /// </summary>
        private bool IsProductWithValidType(Product product)
        {
            if (product is null
                || product.Deleted
                || product.ProductType is not ProductType.SimpleProduct)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tries the lookups in order and returns at the first valid hit: an attribute combination
        /// whose Sku equals SellerSKU, then (only when ProductKey is Sku) a product whose Sku
        /// equals SellerSKU, then a product whose name equals the normalized title. When nothing
        /// matches, both values are null.
        /// </summary>
        private async Task<(Product Product, ProductAttributeCombination Combination)> GetProductByAmazonOrderItemAsync(AmazonOrderItem amazonOrderItem, AmazonSettings amazonSettings)
        {
            (Product Product, ProductAttributeCombination Combination) = (null, null);

            var simpleTitle = AmazonProcessingHelper.SimpleProductName(amazonOrderItem.Title);

            // A title that is empty after whitespace normalization stops the lookup before any
            // search.
            if (simpleTitle == "")
            {
                return (Product, Combination);
            }

            //Lookup based on the variant attributes combination XML.
            Combination = (await (await _productAttributeService.GetAllProductAttributeCombinationsAsync())
                .Where((x) => x.Sku == amazonOrderItem.SellerSKU)
                .AsAsyncEnumerable()).FirstOrDefault();

            if (Combination is not null)
            {
                Product = await _productService.GetProductByIdAsync(Combination.ProductId);
                if (IsProductWithValidType(Product))
                {
                    return (Product, Combination);
                }
            }

            // With any key other than Sku, the search stops after the combination lookup and
            // returns what that lookup found.
            if (amazonSettings.ProductKey != ProductKey.Sku)
            {
                return (Product, Combination);
            }

            // The keyword search only narrows the candidates; the exact, case-sensitive SKU
            // comparison below picks the match.
            var products = await _productService.SearchProductsAsync(keywords: amazonOrderItem.SellerSKU);

            Product = products
                .Where((product) => product.Sku == amazonOrderItem.SellerSKU)
                .FirstOrDefault();

            if (IsProductWithValidType(Product))
            {
                return (Product, Combination);
            }

            (Product, Combination) = (null, null);
            // Name search uses the normalized title; for example, an Amazon title with double
            // spaces matches a product named with single spaces, but letter case must be the same.
            products = await _productService.SearchProductsAsync(keywords: simpleTitle);

            Product = products.Where((p) => p.Name.Equals(simpleTitle)).FirstOrDefault();

            if (IsProductWithValidType(Product))
            {
                return (Product, Combination);
            }

            (Product, Combination) = (null, null);
            return (Product, Combination);
        }

        /// <summary>
        /// Maps an Amazon status onto nop's order, payment and shipping statuses. Any status
        /// without a case, and Pending or PendingAvailability, keeps the defaults Pending, Pending
        /// and NotYetShipped. Canceled changes only the order status, so payment stays Pending.
        /// </summary>
        private (OrderStatus, PaymentStatus, ShippingStatus) GetOrderStatuses(AmazonOrder amazonOrder)
        {
            OrderStatus customerOrderStatus = OrderStatus.Pending;
            PaymentStatus customerPaymentStatus = PaymentStatus.Pending;
            ShippingStatus customerShippingStatus = ShippingStatus.NotYetShipped;

            // Replace AWS order status with Customer/Admin user friendly order status names
            switch (amazonOrder.OrderStatus)
            {
                case AmazonOrderStatus.Unshipped:
                    customerOrderStatus = OrderStatus.Processing;
                    customerPaymentStatus = PaymentStatus.Paid;
                    break;
                case AmazonOrderStatus.PartiallyShipped:
                    customerOrderStatus = OrderStatus.Processing;
                    customerPaymentStatus = PaymentStatus.Paid;
                    customerShippingStatus = ShippingStatus.PartiallyShipped;
                    break;
                case AmazonOrderStatus.Shipped:
                    customerOrderStatus = OrderStatus.Processing;
                    customerPaymentStatus = PaymentStatus.Paid;
                    customerShippingStatus = ShippingStatus.Shipped;
                    break;
                case AmazonOrderStatus.InvoiceUnconfirmed:
                    customerOrderStatus = OrderStatus.Processing;
                    customerPaymentStatus = PaymentStatus.Paid;
                    customerShippingStatus = ShippingStatus.Shipped;
                    break;
                case AmazonOrderStatus.Canceled:
                    customerOrderStatus = OrderStatus.Cancelled;
                    break;
                case AmazonOrderStatus.Pending:
                case AmazonOrderStatus.PendingAvailability:
                    break;
            }
            return (customerOrderStatus, customerPaymentStatus, customerShippingStatus);
        }

        /// <summary>
        /// Re-reads from Amazon each pending Amazon order of the store that is queued by note,
        /// marked UNPROCESSABLE, or has no internal status yet, and updates it. Always returns
        /// true.
        /// </summary>
        private async Task<bool> RetryProcessingAsync(Store store)
        {
            if (debugInfoEnabled)
            {
                await DebugInfoLog($"Starting Retry Processing for {store.Name}");
            }

            var orders = await _orderService.SearchOrdersAsync(storeId: store.Id);
            var queuedOrders = orders
                .Where(n => (string.IsNullOrEmpty(n.AmazonOrderId) == false))
                .Where(n => (n.OrderNotes.Where(n => n.Note.Contains(AmazonRetryQueueName)).Count() > 0 || n.AmazonOrderStatus == Constants.InternalOrderStatus.UNPROCESSABLE || n.AmazonOrderStatus is null))
                .Where(n => n.OrderStatus == OrderStatus.Pending)
                .ToList();

            if (debugInfoEnabled)
            {
                await DebugInfoLog($"Retry Processing for {store.Name} Found: {queuedOrders.Count} Order(s)");
            }

            while (queuedOrders.Any())
            {
                var order = queuedOrders.FirstOrDefault();

                // Each order fetches Amazon orders again through GetOrderAsync, which reloads
                // settings and rebuilds the connection every time.
                var amazonOrders = await GetOrderAsync(store, order.AmazonOrderId);

                // An order not found on Amazon is dropped from this run without changes, so it
                // stays eligible for the next run.
                if (amazonOrders is null || amazonOrders.Count <= 0)
                {
                    queuedOrders.RemoveAt(0);
                    continue;
                }

                var resultForOrder = await ProcessOrderAsync(order, amazonOrders, retryMode: true);

                // Failed processing marks the order UNPROCESSABLE. That status keeps it in the
                // retry selection while it stays Pending.
                if (!resultForOrder)
                {
                    order.AmazonOrderStatus = Constants.InternalOrderStatus.UNPROCESSABLE;
                    await _orderService.UpdateOrderAsync(order);
                }

                queuedOrders.RemoveAt(0);

            }
            if (debugInfoEnabled)
            {
                await DebugInfoLog($"Completed Retry Processing for {store.Name}");
            }

            return true;
        }

        /// <summary>
        /// Filters the store's orders in memory by numeric status and a strict creation cutoff, and
        /// leaves out internally cancelled ones. When onlyAmazonOrders is set, orders without an
        /// Amazon id are also left out. Only the ids are returned.
        /// </summary>
        private async Task<IList<AmazonToNopOrder>> GetOrdersAsync(Store store, int orderStatus, DateTime createdBeforeUtc, bool onlyAmazonOrders)
        {
            return (await _orderService.SearchOrdersAsync(storeId: store.Id))
                .Where(o => (int)o.OrderStatus == orderStatus && o.CreatedOnUtc < createdBeforeUtc)
                .Where(o => o.AmazonOrderStatus != Constants.InternalOrderStatus.CANCELLED)
                .Where(o => !onlyAmazonOrders || !string.IsNullOrEmpty(o.AmazonOrderId))
                .Select(o => new AmazonToNopOrder { OrderId = o.Id, AmazonOrderId = o.AmazonOrderId })
                .ToList();
        }

        /// <summary>
        /// Returns an empty list when the store's settings fail validation. Otherwise it replaces
        /// the shared connection and keeps only orders whose id equals amazonOrderId exactly.
        /// </summary>
        private async Task<IList<AmazonOrder>> GetOrderAsync(Store store, string amazonOrderId)
        {
            var amazonSettings = await _settingService.LoadSettingAsync<AmazonSettings>(store.Id);
            if (!GetAmazonSettings(amazonSettings))
            {
                return new List<AmazonOrder>();
            }

            _amazonConnection = GetAmazonConnection(amazonSettings);
            var (orders, _) = await GetAmazonOrdersAsync(amazonSettings);
            return orders.Where(o => o.AmazonOrderId == amazonOrderId).ToList();
        }

        /// <summary>
        /// Returns false when the Amazon list holds no order with the same id. Otherwise it copies
        /// the mapped statuses and saves.
        /// </summary>
        private async Task<bool> ProcessOrderAsync(Nop.Core.Domain.Orders.Order order, IList<AmazonOrder> amazonOrders, bool retryMode)
        {
            var amazonOrder = amazonOrders.FirstOrDefault(o => o.AmazonOrderId == order.AmazonOrderId);
            if (amazonOrder is null)
            {
                return false;
            }

            (order.OrderStatus, order.PaymentStatus, order.ShippingStatus) = GetOrderStatuses(amazonOrder);
            // Stores Amazon's enum name, for example "Shipped". That is not one of the internal
            // markers, so the order leaves the retry selection unless a note still names the retry
            // queue.
            order.AmazonOrderStatus = amazonOrder.OrderStatus.ToString();
            await _orderService.UpdateOrderAsync(order);
            return true;
        }

        /// <summary>
        /// Tax counts as collected by the marketplace only when the item's tax model is
        /// MarketplaceFacilitator; a missing TaxCollection means it is not.
        /// </summary>
        private bool IsTaxCollectedByMarketplace(AmazonOrderItem amazonOrderItem)
        {
            if (amazonOrderItem.TaxCollection is not null)
            {
                return amazonOrderItem.TaxCollection.Model == TaxCollection.ModelEnum.MarketplaceFacilitator;
            }

            return false;
        }

        /// <summary>
        /// Missing or unparseable amounts become 0. With price 10.00 and tax 2.00: if the
        /// marketplace collected the tax, the result is (12.00, 10.00); if not, the tax is treated
        /// as part of the price, giving (10.00, 8.00).
        /// </summary>
        private (decimal PriceInclTax, decimal PriceExclTax) GetItemPrice(AmazonOrderItem amazonOrderItem)
        {
            decimal.TryParse(amazonOrderItem.ItemPrice?.Amount, NumberStyles.Any, CultureInfo.InvariantCulture, out var price);
            decimal.TryParse(amazonOrderItem.ItemTax?.Amount, NumberStyles.Any, CultureInfo.InvariantCulture, out var tax);

            if (IsTaxCollectedByMarketplace(amazonOrderItem))
            {
                return (price + tax, price);
            }

            return (price, price - tax);
        }

        /// <summary>
        /// Same rule as item prices: shipping 5.00 with tax 1.00 gives (6.00, 5.00) under
        /// marketplace collection and (5.00, 4.00) otherwise.
        /// </summary>
        private (decimal PriceInclTax, decimal PriceExclTax) GetShippingPrice(AmazonOrderItem amazonOrderItem)
        {
            decimal.TryParse(amazonOrderItem.ShippingPrice?.Amount, NumberStyles.Any, CultureInfo.InvariantCulture, out var price);
            decimal.TryParse(amazonOrderItem.ShippingTax?.Amount, NumberStyles.Any, CultureInfo.InvariantCulture, out var tax);

            if (IsTaxCollectedByMarketplace(amazonOrderItem))
            {
                return (price + tax, price);
            }

            return (price, price - tax);
        }

        /// <summary>
        /// Same split for promotions: discount 3.00 with tax 0.50 gives (3.50, 3.00) under
        /// marketplace collection and (3.00, 2.50) otherwise.
        /// </summary>
        private (decimal DiscountInclTax, decimal DiscountExclTax) GetPromotionDiscount(AmazonOrderItem amazonOrderItem)
        {
            decimal.TryParse(amazonOrderItem.PromotionDiscount?.Amount, NumberStyles.Any, CultureInfo.InvariantCulture, out var discount);
            decimal.TryParse(amazonOrderItem.PromotionDiscountTax?.Amount, NumberStyles.Any, CultureInfo.InvariantCulture, out var tax);

            if (IsTaxCollectedByMarketplace(amazonOrderItem))
            {
                return (discount + tax, discount);
            }

            return (discount, discount - tax);
        }

        /// <summary>
        /// Passes straight through to PrepareOrderDetailsAsync and returns its container unchanged.
        /// </summary>
        private async Task<PlaceAmazonOrderContainter> PlaceOrderAsync(ProcessAmazonRequest processAmazonRequest)
        {
            return await PrepareOrderDetailsAsync(processAmazonRequest);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Any exception from the order work is logged through the plugin logger, when one exists,
        /// and swallowed, so the calling task does not see a failure.
        /// </summary>
        public virtual async Task SyncAsync()
        {
            #region Sync Orders

            try
            {
                await DoWork();
            }
            catch (Exception ex)
            {
                if (_zendatraLogger is not null)
                {
                    await _zendatraLogger.LogAsync($"Error Fetching Amazon Order Data", ex);
                }
            }

            #endregion
        }

        public virtual async Task UploadPriceQuantityAsync()
        {
            // Queued price/quantity entries are the work list; an empty queue ends the job before
            // any store is contacted.
            var amazonPriceQuantities = await _amazonConnectorService.GetAmazonPriceQuantitiesAsync();

            if (!amazonPriceQuantities.Any())
            {
                return;
            }

            // Duplicate product ids from several queue entries collapse to one product.
            int[] productIds = amazonPriceQuantities.Select(s => s.ProductId).Distinct().ToArray();

            if (debugInfoEnabled)
            {
                await DebugInfoLog(string.Format("Upload PriceQuantityAsync Job Found {0}", string.Join(",", productIds)));
            }

            var products = new List<Product>();
            // Loads products in batches of 50 ids and keeps only simple products; for example, 120
            // ids are loaded as 50, 50 and 20.
            while (productIds.Any())
            {
                products.AddRange((await _productService.GetProductsByIdsAsync(productIds.Take(50).ToArray()))
                        .Where(p => p.ProductType is ProductType.SimpleProduct));
                productIds = productIds.Skip(50).ToArray();
            }

            // When no queued id maps to a simple product, the whole queue is deleted without
            // uploading.
            if (!products.Any())
            {
                if (debugInfoEnabled)
                {
                    await DebugInfoLog("Deleting products ids that aren't in the product table");
                }

                foreach (var amazonPriceQuantity in amazonPriceQuantities)
                {
                    await _amazonConnectorService.DeleteAmazonPriceQuantityAsync(amazonPriceQuantity);
                }

                return;
            }

            // The queue is cleared only if every store that attempted an upload succeeded. Stores
            // with invalid settings, or with both upload options off, are skipped and do not count
            // as failures.
            bool result = true;
            foreach (var store in await _storeService.GetAllStoresAsync())
            {
                var amazonSettings = await _settingService.LoadSettingAsync<AmazonSettings>(store.Id);

                if (GetAmazonSettings(amazonSettings))
                {
                    if (!amazonSettings.UploadPrice && !amazonSettings.UploadStockQuantity)
                    {
                        continue;
                    }

                    if (debugInfoEnabled)
                    {
                        await DebugInfoLog(string.Format("Upload PriceQuantityAsync Job Starting for {0}", store.Name));
                    }

                    // Each store gets the same product list; its own settings decide the SKU
                    // source, the markup and which columns are filled.
                    var resultPerStore = await UploadProductsToAmazonAsync(products, amazonSettings, store);

                    if (debugInfoEnabled)
                    {
                        await DebugInfoLog(string.Format("Upload PriceQuantityAsync Job Starting for {0} - Result: {1}", store.Name, resultPerStore));
                    }

                    if (!resultPerStore)
                    {
                        result = resultPerStore;
                    }
                }
            }

            // On any store failure the queue entries stay, so the next run uploads them again to
            // every store.
            if (result)
            {
                foreach (var amazonPriceQuantity in amazonPriceQuantities)
                {
                    await _amazonConnectorService.DeleteAmazonPriceQuantityAsync(amazonPriceQuantity);
                }
            }
        }

        /// <summary>
        /// For each PII record returned, it clears the billing and shipping addresses of the linked
        /// order and then deletes the record.
        /// </summary>
        public async Task DeleteOldPIIAsync()
        {
            var orders = await _amazonConnectorService.GetAmazonPIIsAsync(30);

            if (!orders.Any())
            {
                return;
            }

            foreach (var amazonPII in orders)
            {
                var order = await _orderService.GetOrderByIdAsync(amazonPII.OrderId);

                if (order is not null)
                {
                    var billingAddress = await _addressService.GetAddressByIdAsync(order.BillingAddressId);

                    await ClearAddressAsync(billingAddress);

                    // An order without a shipping address passes id 0 here.
                    var shippingAddress = await _addressService.GetAddressByIdAsync(order.ShippingAddressId.GetValueOrDefault());

                    await ClearAddressAsync(shippingAddress);
                }

                // The record is deleted even when its order no longer exists, so it is not handled
                // again.
                await _amazonConnectorService.DeleteAmazonPIIAsync(amazonPII);
            }
        }

        #endregion
    }
}
