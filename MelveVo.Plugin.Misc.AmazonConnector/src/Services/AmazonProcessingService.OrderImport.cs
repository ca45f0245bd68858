/*
 * Imports Amazon orders for one store into nopCommerce and keeps the statuses of orders imported
 * earlier in step with Amazon. ProcessOrdersAsync loads the store's Amazon settings, opens a
 * connection, fetches the Amazon orders and looks up, in one batch, the local orders already tied
 * to those Amazon ids. Each Amazon order then either updates the matching local order's statuses
 * or becomes a new local order with items, inventory changes, a hidden note holding the Amazon id
 * and order events. Settings and the connection field are set before the loop, and the per-order
 * work reuses them.
 */
using System.Globalization;
using System.Text;
using FikaAmazonAPI;
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.ScheduleTasks;
using AmazonOrder = FikaAmazonAPI.AmazonSpApiSDK.Models.Orders.Order;

namespace MelveVo.Plugin.Misc.AmazonConnector.Services
{
    public partial class AmazonProcessingService : IAmazonProcessingService
    {
        /// <summary>
        /// Returns false for a null store, a failed fetch or any failed placement, and true when
        /// the settings check fails or every placement succeeded. A placement failure does not stop
        /// the loop, so later orders are still imported.
        /// </summary>
        public virtual async Task<bool> ProcessOrdersAsync(Store store)
        {
            if (store == null) return false;

            var settings = await _settingService.LoadSettingAsync<AmazonSettings>(store.Id);

            // When the settings check fails the run counts as done rather than failed, so the
            // caller sees success and nothing is fetched.
            if (!GetAmazonSettings(settings)) return true;

            var utcNow = DateTime.UtcNow;
            // TimeSpan.Days is the whole number of days, truncated. If LastUpdated is 90 days
            // back, diff is 90 and the cutoff moves to now. If LastUpdated lies in the future,
            // diff is negative and it also moves to now. Only the loaded settings object changes
            // here, and that object is what GetAmazonOrdersAsync receives.
            var diff = (utcNow - settings.LastUpdated).Days;

            if (diff < 0 || diff > 80) settings.LastUpdated = utcNow;

            if (debugInfoEnabled) await LogMessageAsync($"Processing Orders: Store ID: {store.Id}, LastDatetimeUtc: {settings.LastUpdated}.");

            // Stored in a field the class shares, so calls made later in this run see the
            // connection built from this store's settings.
            _amazonConnection = GetAmazonConnection(settings);

            (var orders, var failed) = await GetAmazonOrdersAsync(settings);

            // A failed fetch ends the run before any local order is read or changed, and it is
            // logged as a warning whether or not debug logging is on.
            if (failed)
            {
                if (debugInfoEnabled) await LogMessageAsync("Unable to retrieve amazon orders.");

                await _logger.WarningAsync("Unable to retrieve amazon orders.");

                return false;
            }

            // One batched lookup keyed by Amazon order id, so the loop checks for earlier imports
            // in the dictionary instead of querying per order.
            var existingOrders = await GetOrdersByAmazonOrderIdsAsync(orders.Select(a => a.AmazonOrderId).ToList());
            var placeFailed = false;

            foreach (var amazonOrder in orders)
            {
                // Orders without an id cannot be matched to a local order or recorded in a note,
                // so they are dropped.
                if (string.IsNullOrWhiteSpace(amazonOrder.AmazonOrderId)) continue;

                // This check runs before the existing-order lookup, so an order in one of these
                // three states is skipped whether or not it was imported before. The message is
                // logged even when debug logging is off.
                if (amazonOrder.OrderStatus == AmazonOrder.OrderStatusEnum.Pending || amazonOrder.OrderStatus == AmazonOrder.OrderStatusEnum.PendingAvailability || amazonOrder.OrderStatus == AmazonOrder.OrderStatusEnum.Canceled)
                {
                    await LogMessageAsync($"Order ID {amazonOrder.AmazonOrderId} is {amazonOrder.OrderStatus}.");

                    continue;
                }


                // The debug dump includes buyer name, email and the whole order as JSON, so it
                // only runs when debug logging is enabled.
                if (debugInfoEnabled)
                {
                    var orderLog = new StringBuilder();

                    orderLog.AppendLine($"Processing order ID: {amazonOrder.AmazonOrderId}");
                    orderLog.AppendLine($"Buyer name: {amazonOrder.BuyerInfo?.BuyerName}");
                    orderLog.AppendLine($"Buyer email: {amazonOrder.BuyerInfo?.BuyerEmail}");
                    orderLog.AppendLine($"Fullfillment channel: {amazonOrder.FulfillmentChannel}");
                    orderLog.AppendLine($"Order status: {amazonOrder.OrderStatus}");
                    orderLog.AppendLine($"Order Total: {amazonOrder.OrderTotal?.Amount} {amazonOrder.OrderTotal?.CurrencyCode}");
                    orderLog.AppendLine($"Qty Shipped: {amazonOrder.NumberOfItemsShipped}");
                    orderLog.AppendLine($"Qty Unshipped: {amazonOrder.NumberOfItemsUnshipped}");
                    orderLog.AppendLine($"Purchase Date: {amazonOrder.PurchaseDate}");
                    orderLog.AppendLine($"Amazon Order: {amazonOrder.ToJson()}");
                    orderLog.AppendLine("============================");

                    await LogMessageAsync(orderLog.ToString());
                }

                //convert order status
                (var orderStatus, var paymentStatus, var shippingStatus) = GetOrderStatuses(amazonOrder);

                //try to find existing order
                Order? workingOrder = null;

                // A hit means this Amazon order was imported in an earlier run and only its
                // statuses may change. A miss leads to a new import below.
                if (existingOrders.ContainsKey(amazonOrder.AmazonOrderId)) workingOrder = existingOrders[amazonOrder.AmazonOrderId];

                //if order was found, attempt to update status if needed
                if (workingOrder != null)
                {
                    if (debugInfoEnabled) await LogMessageAsync($"Order found in nopCommerce.");

                    //if status is unchanged then continue
                    if (workingOrder.OrderStatus == orderStatus
                        && workingOrder.ShippingStatus == shippingStatus
                        && workingOrder.PaymentStatus == paymentStatus)
                    {
                        continue;
                    }

                    if (debugInfoEnabled)
                    {
                        var orderLog = new StringBuilder();

                        orderLog.AppendLine($"Old order status: {workingOrder.OrderStatus} New order status {orderStatus}");
                        orderLog.AppendLine($"Old shipping status: {workingOrder.ShippingStatus} New order status {shippingStatus}");
                        orderLog.AppendLine($"Old payment status: {workingOrder.PaymentStatus} New order status {paymentStatus}");

                        await LogMessageAsync(orderLog.ToString());
                    }

                    // Capture is flagged only on a move into Paid. A move into Cancelled in the
                    // same pass clears capture and flags cancel instead, so cancel wins when both
                    // change at once.
                    var cancelOrder = false;
                    var captureOrder = false;

                    //order status changed to payment received, mark for capture
                    if (workingOrder.PaymentStatus != paymentStatus && paymentStatus == PaymentStatus.Paid)
                    {
                        captureOrder = true;
                    }

                    //order status changed to cancelled, mark for cancellation instead of capture
                    if (workingOrder.OrderStatus != orderStatus && orderStatus == OrderStatus.Cancelled)
                    {
                        captureOrder = false;

                        cancelOrder = true;
                    }

                    //amazon seems to reset orders back to unshipped sometimes, so try to account for that
                    if (workingOrder.ShippingStatus != shippingStatus)
                    {
                        // Once the local order has reached one of these four states, the Amazon
                        // value is dropped and the local one kept. For example, local Shipped
                        // against an Amazon value mapped to NotYetShipped stays Shipped. Because
                        // any change away from these four is held back, Shipped to Delivered is
                        // held back too.
                        if (workingOrder.ShippingStatus == ShippingStatus.Delivered
                            || workingOrder.ShippingStatus == ShippingStatus.Shipped
                            || workingOrder.ShippingStatus == ShippingStatus.PartiallyShipped
                            || workingOrder.ShippingStatus == ShippingStatus.ShippingNotRequired)
                        {
                            shippingStatus = workingOrder.ShippingStatus;
                        }
                    }

                    // Order and payment statuses are copied as mapped. Only the shipping status
                    // may have been replaced by the rule above.
                    workingOrder.ShippingStatus = shippingStatus;
                    workingOrder.OrderStatus = orderStatus;
                    workingOrder.PaymentStatus = paymentStatus;

                    await _orderService.UpdateOrderAsync(workingOrder);

                    // Both capture and cancel write the same attribute with the value true, and
                    // only when the sandbox setting is on. With the sandbox off, a status change
                    // is saved but nothing is queued.
                    if ((captureOrder || cancelOrder) && settings.UseSandbox)
                    {
                        await _genericAttributeService.SaveAttributeAsync(workingOrder, CAPTURE_ORDER_ATTRIBUTE_NAME, true);
                    }

                    continue;
                }

                //skip cancelled orders
                if (orderStatus == OrderStatus.Cancelled)
                {
                    continue;
                }

                //get nop customer based on email
                if (debugInfoEnabled) await LogMessageAsync($"Attempt to lookup customer with buyer email.");

                // This address serves as the shared customer and as the fallback when the buyer's
                // email finds no customer. Without a setting, the literal placeholder is used, so
                // every such order lands on one customer.
                var emailAddress = string.IsNullOrEmpty(settings.VirtualEmailAddress) ? "no_email_specified" : settings.VirtualEmailAddress.Trim();

                if (debugInfoEnabled) await LogMessageAsync($"Using email address {emailAddress}");

                Customer? nopCustomer;

                // In shared mode every order goes to one customer. Otherwise the trimmed buyer
                // email is tried first, and a blank email or no match falls back to the shared
                // address.
                if (settings.UseOneCustomerForAllOrders)
                {
                    nopCustomer = await GetOrCreateCustomerByEmailAsync(emailAddress, store.Id);
                }
                else
                {
                    nopCustomer = string.IsNullOrWhiteSpace(amazonOrder.BuyerInfo?.BuyerEmail) ?
                        null :
                        await _customerService.GetCustomerByEmailAsync(amazonOrder.BuyerInfo.BuyerEmail.Trim());

                    if (nopCustomer == null) nopCustomer = await GetOrCreateCustomerByEmailAsync(emailAddress, store.Id);  
                }
               
                //no customer found, skip import
                if (nopCustomer == null)
                {
                    continue;
                }

                if (debugInfoEnabled) await LogMessageAsync($"Found Matching Customer: {nopCustomer.Id}");

                //place amazon order using nop logic
                var request = new ProcessAmazonRequest();

                request.StoreId = store.Id;
                request.CustomerId = nopCustomer.Id;
                request.CustomerEmail = nopCustomer.Email;
                request.PaymentMethodSystemName = AMAZON_PAYMENT_METHOD;
                request.AmazonOrder = amazonOrder;
                request.AmazonOrderId = amazonOrder.AmazonOrderId;
                request.OrderGuid = Guid.NewGuid();
                request.AmazonSettings = settings;

                var res = await PlaceOrderAsync(request);

                // A placement error is logged and recorded for the return value, but it does not
                // stop the loop. The same Amazon order is tried again on a later run because
                // nothing local was saved for it here.
                if (res.Error)
                {
                    if (debugInfoEnabled) await LogMessageAsync("Error create order.");

                    await _logger.WarningAsync("Error create order.");

                    placeFailed = true;
                    continue;
                }

                if (debugInfoEnabled) await LogMessageAsync("Begin processing new order...");

                // Missing addresses or no line items skip the order silently, without setting
                // placeFailed, so the run can still report success.
                if (res.BillingAddress == null || res.ShippingAddress == null)
                {
                    if (debugInfoEnabled) await LogMessageAsync($"Billing or Shipping address is null, skipping.");

                    continue;
                }

                if (!res.OrderItems.Any())
                {
                    if (debugInfoEnabled) await LogMessageAsync($"No line items, skipping.");

                    continue;
                }

                var utcPurchaseDate = DateTime.UtcNow;

                // Falls back to the current UTC time when the date is blank or not in exactly this
                // format. A value carrying fractional seconds does not match, so the current time
                // is used.
                if (!string.IsNullOrWhiteSpace(amazonOrder.PurchaseDate)
                    && DateTime.TryParseExact(amazonOrder.PurchaseDate, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedPurchaseDate)) utcPurchaseDate = parsedPurchaseDate.ToUniversalTime();

                // The payment method name is stored in CustomerIp, and the purchase date serves as
                // both PaidDateUtc and CreatedOnUtc. Card fields are blank because payment
                // happened on Amazon. The null-forgiving operators rely on PlaceOrderAsync filling
                // Customer and CustomerLanguage when it reports no error.
                var order = new Order
                {
                    StoreId = request.StoreId,
                    OrderGuid = request.OrderGuid,
                    CustomerId = res.Customer!.Id,
                    CustomerLanguageId = res.CustomerLanguage!.Id,
                    CustomerTaxDisplayType = res.CustomerTaxDisplayType,
                    CustomerIp = AMAZON_PAYMENT_METHOD,
                    OrderSubtotalInclTax = res.OrderSubTotalInclTax,
                    OrderSubtotalExclTax = res.OrderSubTotalExclTax,
                    OrderSubTotalDiscountInclTax = res.OrderSubTotalDiscountInclTax,
                    OrderSubTotalDiscountExclTax = res.OrderSubTotalDiscountExclTax,
                    OrderShippingInclTax = res.OrderShippingTotalInclTax,
                    OrderShippingExclTax = res.OrderShippingTotalExclTax,
                    PaymentMethodAdditionalFeeInclTax = res.PaymentAdditionalFeeInclTax,
                    PaymentMethodAdditionalFeeExclTax = res.PaymentAdditionalFeeExclTax,
                    TaxRates = res.TaxRates,
                    OrderTax = res.OrderTaxTotal,
                    OrderTotal = res.OrderTotal,
                    RefundedAmount = decimal.Zero,
                    OrderDiscount = res.OrderDiscountAmount,
                    CheckoutAttributeDescription = res.CheckoutAttributeDescription,
                    CheckoutAttributesXml = res.CheckoutAttributesXml,
                    CustomerCurrencyCode = res.CustomerCurrencyCode,
                    CurrencyRate = res.CustomerCurrencyRate,
                    AffiliateId = res.AffiliateId,
                    OrderStatus = orderStatus,
                    AllowStoringCreditCardNumber = false,
                    CardType = string.Empty,
                    CardName = string.Empty,
                    CardNumber = string.Empty,
                    MaskedCreditCardNumber = string.Empty,
                    CardCvv2 = string.Empty,
                    CardExpirationMonth = string.Empty,
                    CardExpirationYear = string.Empty,
                    PaymentMethodSystemName = request.PaymentMethodSystemName,
                    PaymentStatus = paymentStatus,
                    PaidDateUtc = utcPurchaseDate,
                    BillingAddressId = res.BillingAddress != null ? res.BillingAddress.Id : 0,
                    ShippingAddressId = res.ShippingAddress != null ? res.ShippingAddress.Id : 0,
                    ShippingStatus = res.ShippingStatus,
                    ShippingMethod = res.ShippingMethodName,
                    PickupInStore = res.PickupInStore,
                    ShippingRateComputationMethodSystemName = res.ShippingRateComputationMethodSystemName,
                    CustomValuesXml = null,
                    VatNumber = res.VatNumber,
                    CreatedOnUtc = utcPurchaseDate,
                    CustomOrderNumber = string.Empty
                };

                // Echoes the assembled order before insert, so the logged values are exactly what
                // gets saved.
                if (debugInfoEnabled)
                {
                    var orderLog = new StringBuilder();

                    orderLog.AppendLine($"New Order Import: ");
                    orderLog.AppendLine($"StoreId: {order.StoreId}");
                    orderLog.AppendLine($"OrderGuid: {order.OrderGuid}");
                    orderLog.AppendLine($"CustomerId: {order.CustomerId}");
                    orderLog.AppendLine($"CustomerLanguageId: {order.CustomerLanguageId}");
                    orderLog.AppendLine($"CustomerTaxDisplayType: {order.CustomerTaxDisplayType}");
                    orderLog.AppendLine($"OrderSubtotalInclTax: {order.OrderSubtotalInclTax}");
                    orderLog.AppendLine($"OrderSubtotalExclTax: {order.OrderSubtotalExclTax}");
                    orderLog.AppendLine($"OrderSubTotalDiscountInclTax: {order.OrderSubTotalDiscountInclTax}");
                    orderLog.AppendLine($"OrderSubTotalDiscountExclTax: {order.OrderSubTotalDiscountExclTax}");
                    orderLog.AppendLine($"OrderShippingInclTax: {order.OrderShippingInclTax}");
                    orderLog.AppendLine($"OrderShippingExclTax: {order.OrderShippingExclTax}");
                    orderLog.AppendLine($"PaymentMethodAdditionalFeeInclTax: {order.PaymentMethodAdditionalFeeInclTax}");
                    orderLog.AppendLine($"PaymentMethodAdditionalFeeExclTax: {order.PaymentMethodAdditionalFeeExclTax}");
                    orderLog.AppendLine($"TaxRates: {order.TaxRates}");
                    orderLog.AppendLine($"OrderTax: {order.OrderTax}");
                    orderLog.AppendLine($"OrderTotal: {order.OrderTotal}");
                    orderLog.AppendLine($"RefundedAmount: {order.RefundedAmount}");
                    orderLog.AppendLine($"OrderDiscount: {order.OrderDiscount}");
                    orderLog.AppendLine($"CheckoutAttributeDescription: {order.CheckoutAttributeDescription}");
                    orderLog.AppendLine($"CheckoutAttributesXml: {order.CheckoutAttributesXml}");
                    orderLog.AppendLine($"CustomerCurrencyCode: {order.CustomerCurrencyCode}");
                    orderLog.AppendLine($"CurrencyRate: {order.CurrencyRate}");
                    orderLog.AppendLine($"AffiliateId: {order.AffiliateId}");
                    orderLog.AppendLine($"OrderStatus: {order.OrderStatus}");
                    orderLog.AppendLine($"AllowStoringCreditCardNumber: {order.AllowStoringCreditCardNumber}");
                    orderLog.AppendLine($"PaymentMethodSystemName {order.PaymentMethodSystemName}");
                    orderLog.AppendLine($"PaymentStatus: {order.PaymentStatus}");
                    orderLog.AppendLine($"BillingAddressId: {order.BillingAddressId}");
                    orderLog.AppendLine($"ShippingAddressId: {order.ShippingAddressId}");
                    orderLog.AppendLine($"ShippingStatus: {order.ShippingStatus}");
                    orderLog.AppendLine($"ShippingMethod: {order.ShippingMethod}");
                    orderLog.AppendLine($"PickupInStore: {order.PickupInStore}");
                    orderLog.AppendLine($"ShippingRateComputationMethodSystemName {order.ShippingRateComputationMethodSystemName}");
                    orderLog.AppendLine($"CreatedOnUtc {order.CreatedOnUtc}");

                    await LogMessageAsync(orderLog.ToString());
                }

                // The custom number is generated after the insert, when the order has its database
                // Id. A second update is then needed to save it.
                await _orderService.InsertOrderAsync(order);

                //set a friendlier order number if possible
                order.CustomOrderNumber = _customNumberFormatter.GenerateOrderCustomNumber(order);
                await _orderService.UpdateOrderAsync(order);

                // Creates a tracking row for the new order when personal-data access is enabled.
                // Only the order Id and a timestamp are written here.
                if (settings.AccessPersonallyIdentifiableInformation)
                {
                    await _amazonConnectorService.InsertAmazonPIIAsync(new AmazonPII
                    {
                        OrderId = order.Id,
                        CreatedOnUtc = DateTime.UtcNow
                    });
                }

                //add products and stock adjustments
                if (!settings.NotImportProducts)
                {
                    if (debugInfoEnabled) await LogMessageAsync($"Processing Order Items...");

                    foreach (var item in res.OrderItems)
                    {
                        if (debugInfoEnabled) await LogMessageAsync($"Processing Order Item: {item.ASIN}...");

                        //try to find matching product
                        var (product, productAttributeCombination) = await FindProductOrAttributeCombinationAsync(item, settings);

                        // Items with no matching product are skipped. The order totals from res
                        // stay as computed, so they can exceed the sum of the saved items.
                        if (product == null) continue;

                        var unitPriceInclTax = decimal.Zero;
                        var unitPriceExclTax = decimal.Zero;

                        var (totalPriceInclTax, totalPriceExclTax) = GetItemPrice(item);

                        var (totalDiscountAmountInclTax, totalDiscountAmountExclTax) = GetPromotionDiscount(item);

                        // A missing quantity counts as 1. A quantity of 0 skips the division and
                        // leaves unit prices at zero. For example, a total of 30 for quantity 3
                        // gives a unit price of 10.
                        var qty = item.QuantityOrdered ?? 1;

                        if (qty > 0)
                        {
                            unitPriceInclTax = totalPriceInclTax / qty;
                            unitPriceExclTax = totalPriceExclTax / qty;
                        }

                        // The weight comes from the local product, not from Amazon.
                        var weight = product.Weight;

                        string? attributeDescription = string.Empty;
                        string? attributesXml = null;

                        // A matched attribute combination supplies its attribute XML and a
                        // formatted description. Plain products keep an empty description and null
                        // XML.
                        if (productAttributeCombination != null)
                        {
                            attributesXml = productAttributeCombination.AttributesXml;

                            attributeDescription = await _productAttributeFormatter.FormatAttributesAsync(product, attributesXml, res.Customer!, ",", true, true, true, true, true);
                        }

                        var orderItem = new OrderItem()
                        {
                            OrderItemGuid = Guid.NewGuid(),
                            OrderId = order.Id,
                            ProductId = product.Id,
                            UnitPriceInclTax = unitPriceInclTax,
                            UnitPriceExclTax = unitPriceExclTax,
                            PriceInclTax = totalPriceInclTax,
                            PriceExclTax = totalPriceExclTax,
                            OriginalProductCost = product.ProductCost,
                            AttributeDescription = attributeDescription,
                            AttributesXml = attributesXml,
                            Quantity = qty,
                            DiscountAmountInclTax = totalDiscountAmountInclTax,
                            DiscountAmountExclTax = totalDiscountAmountExclTax,
                            DownloadCount = 0,
                            IsDownloadActivated = false,
                            LicenseDownloadId = 0,
                            ItemWeight = weight,
                            RentalStartDateUtc = null,
                            RentalEndDateUtc = null
                        };

                        await _orderService.InsertOrderItemAsync(orderItem);

                        // Stock drops by the quantity just saved, so each imported unit reduces
                        // inventory once.
                        await _productService.AdjustInventoryAsync(product, -orderItem.Quantity, string.Empty, string.Empty);
                    }
                }

                if (debugInfoEnabled) await LogMessageAsync($"Inserting Order Note..(attach amazon id): {order.Id}");

                // The hidden note ties the local order to its Amazon id, and it is written on
                // every successful import, even when product import is off.
                await _orderService.InsertOrderNoteAsync(new OrderNote
                {
                    OrderId = order.Id,
                    Note = $"{AmazonOrderNotePrefix}{amazonOrder.AmazonOrderId}",//dont show to customer
                    DisplayToCustomer = false,
                    CreatedOnUtc = DateTime.UtcNow
                });


                if (debugInfoEnabled) await LogMessageAsync($"Order was successfully imported with new ID: {order.Id}");

                // Event failures are logged and swallowed, so an order already saved is not undone
                // and the loop continues.
                try
                {
                    //Publish Order Created Event
                    await _eventPublisher.PublishAsync(new OrderPlacedEvent(order));

                    //Publish Order Paid Event
                    if (order.PaymentStatus == PaymentStatus.Paid)
                    {
                        await _eventPublisher.PublishAsync(new OrderPaidEvent(order));
                    }
                }
                catch (Exception ex)
                {
                    await _logger.ErrorAsync(ex.Message, ex);

                    if (debugInfoEnabled) await LogMessageAsync($"{order.Id} processing error: {ex.Message} / {ex.StackTrace}");
                }

                //don't queue capture for 7 or more days old
                var daysDiff = (DateTime.UtcNow - order.CreatedOnUtc).TotalDays;

                // A new order is queued only when it is younger than 7 days, the sandbox setting
                // is on and its mapped payment status is Paid.
                if (daysDiff < 7 && settings.UseSandbox && paymentStatus == PaymentStatus.Paid)
                {
                    await _genericAttributeService.SaveAttributeAsync(order, CAPTURE_ORDER_ATTRIBUTE_NAME, true);
                }
            }

            // True only when no PlaceOrderAsync call in this run reported an error. Skipped orders
            // do not count as failures.
            return !placeFailed;
        }
    }
}
