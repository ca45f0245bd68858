/*
 * Turns an incoming Amazon order request into an order container ready for placing. It resolves
 * the customer, currency and language, and stores one new address used for both billing and
 * shipping. It fetches the order's line items and sums item, shipping, tax and discount amounts
 * into order-level totals. Everything runs top to bottom in one async method. Only a missing
 * customer, currency or language stops it with an ArgumentException. The parsed order total is
 * also written back onto the request object, so the caller sees it after the call returns.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using MelveVo.Plugin.Misc.AmazonConnector.Extensions;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;

namespace MelveVo.Plugin.Misc.AmazonConnector.Services
{
    /// <inheritdoc />
    public partial class AmazonProcessingService : IAmazonProcessingService
    {
        /// <inheritdoc />
        public virtual async Task<PlaceAmazonOrderContainter> PrepareOrderDetailsAsync(ProcessAmazonRequest processAmazonRequest)
        {
            // The container is filled field by field below and returned at the end; AffiliateId is
            // fixed at zero.
            var order = new PlaceAmazonOrderContainter
            {
                AffiliateId = 0,
            };

            #region Prepare customer info

            // A missing customer aborts the whole preparation before any address is inserted or
            // items are fetched.
            order.Customer = await _customerService.GetCustomerByIdAsync(processAmazonRequest.CustomerId) ??
                             throw new ArgumentException("Customer is not set");

            // The code defaults to the primary store currency and is replaced by the Amazon order
            // total's code only when that code is present and not blank.
            var currencyCode = (await _currencyService.GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId)).CurrencyCode;

            if (!string.IsNullOrWhiteSpace(processAmazonRequest.AmazonOrder.OrderTotal?.CurrencyCode))
            {
                currencyCode = processAmazonRequest.AmazonOrder.OrderTotal?.CurrencyCode;
            }

            // Falls back in order: the currency matching the code, then the first currency
            // available to the store, then an exception. For example, an Amazon code that is not
            // configured in the store yields the store's first currency, so CustomerCurrencyCode
            // can differ from Amazon's code.
            var customerCurrency = (await _currencyService.GetCurrencyByCodeAsync(currencyCode))
                                   ?? (await _currencyService.GetAllCurrenciesAsync(storeId: processAmazonRequest.StoreId)).FirstOrDefault() ?? throw new ArgumentException("Currency is not set");

            var primaryStoreCurrency = await _currencyService.GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId);

            order.CustomerCurrencyCode = customerCurrency.CurrencyCode;
            // The rate is expressed relative to the primary store currency, e.g. a customer rate
            // of 1.8 against a primary rate of 2.0 gives 0.9.
            order.CustomerCurrencyRate = customerCurrency.Rate / primaryStoreCurrency.Rate;

            // The first language available to the store is used; a store with none aborts with an
            // exception.
            var customerLanguage = (await _languageService.GetAllLanguagesAsync(storeId: processAmazonRequest.StoreId))
                .FirstOrDefault() ?? throw new ArgumentException("Language is not set");

            order.CustomerLanguage = customerLanguage;
            
            // Both addresses stay null when Amazon supplies no shipping address.
            order.BillingAddress = null;
            order.ShippingAddress = null;

            #region Address Prepare

            if (processAmazonRequest.AmazonOrder.ShippingAddress != null)
            {
                // Stays null when the country code is blank or matches no two-letter ISO code,
                // leaving CountryId empty on the address.
                Country country = null;

                if (!string.IsNullOrWhiteSpace(processAmazonRequest.AmazonOrder.ShippingAddress.CountryCode))
                {
                    country = await _countryService.GetCountryByTwoLetterIsoCodeAsync(
                        processAmazonRequest.AmazonOrder.ShippingAddress.CountryCode);
                }

                StateProvince stateProvince = null;

                if (!string.IsNullOrWhiteSpace(processAmazonRequest.AmazonOrder.ShippingAddress.StateOrRegion))
                {
                    var aStateOrRegion = processAmazonRequest.AmazonOrder.ShippingAddress.StateOrRegion;
                    // Tries the value as an abbreviation first, then falls back to a
                    // case-insensitive match on state names. For example, "CA" can match by
                    // abbreviation and "california" by the name "California". If neither matches,
                    // StateProvinceId stays null.
                    stateProvince = await _stateProvinceService.GetStateProvinceByAbbreviationAsync(aStateOrRegion);

                    if (stateProvince == null)
                    {
                        var list = await _stateProvinceService.GetStateProvincesAsync(true);

                        stateProvince = list.FirstOrDefault(_ => string.Equals(
                            _.Name,
                            aStateOrRegion,
                            StringComparison.OrdinalIgnoreCase));
                    }
                }

                // Logging of the raw address, including its full JSON, happens only when debug
                // info is enabled.
                if (debugInfoEnabled)
                {
                    var sb = new StringBuilder();
                    sb.AppendLine($"Processing order shipping address details:");
                    sb.AppendLine($"Address line 1: {processAmazonRequest.AmazonOrder.ShippingAddress.AddressLine1}");
                    sb.AppendLine($"Address line 2: {processAmazonRequest.AmazonOrder.ShippingAddress.AddressLine2}");
                    sb.AppendLine($"Address line 3: {processAmazonRequest.AmazonOrder.ShippingAddress.AddressLine3}");
                    sb.AppendLine($"City: {processAmazonRequest.AmazonOrder.ShippingAddress.City}");
                    sb.AppendLine($"Country code: {processAmazonRequest.AmazonOrder.ShippingAddress.CountryCode}");
                    sb.AppendLine($"County: {processAmazonRequest.AmazonOrder.ShippingAddress.County}");
                    sb.AppendLine($"District: {processAmazonRequest.AmazonOrder.ShippingAddress.District}");
                    sb.AppendLine($"Name: {processAmazonRequest.AmazonOrder.ShippingAddress.Name}");
                    sb.AppendLine($"Phone: {processAmazonRequest.AmazonOrder.ShippingAddress.Phone}");
                    sb.AppendLine($"Postal code: {processAmazonRequest.AmazonOrder.ShippingAddress.PostalCode}");
                    sb.AppendLine($"State or region: {processAmazonRequest.AmazonOrder.ShippingAddress.StateOrRegion}");
                    sb.AppendLine($"Json: {processAmazonRequest.AmazonOrder.ShippingAddress.ToJson()}");

                    await LogMessageAsync(sb.ToString());
                }

                // The name is split only when it has exactly two space-separated parts. "Jane Doe"
                // becomes Jane and Doe. "Mary Ann Smith" keeps the whole string as FirstName with
                // an empty LastName. Because empty entries are dropped, repeated spaces between
                // two words still count as two parts.
                var firstName = "";
                var lastName = "";

                if (!string.IsNullOrWhiteSpace(processAmazonRequest.AmazonOrder.ShippingAddress.Name))
                {
                    firstName = processAmazonRequest.AmazonOrder.ShippingAddress.Name;
                    var nameParts = firstName.Split(" ",
                        StringSplitOptions.RemoveEmptyEntries);

                    if (nameParts.Length == 2)
                    {
                        firstName = nameParts[0];
                        lastName = nameParts[1];
                    }
                }

                var address1 = processAmazonRequest.AmazonOrder.ShippingAddress.AddressLine1;
                var address2 = processAmazonRequest.AmazonOrder.ShippingAddress.AddressLine2;

                if (!_addressSettings.StreetAddress2Enabled)
                {
                    address1 = $"{address1} {address2}".Trim();
                    address2 = "";
                }

                var address = new Address
                {
                    Email = processAmazonRequest.CustomerEmail,
                    PhoneNumber = processAmazonRequest.AmazonOrder.ShippingAddress.Phone,
                    City = processAmazonRequest.AmazonOrder.ShippingAddress.City,
                    Address1 = address1,
                    Address2 = address2,
                    ZipPostalCode = processAmazonRequest.AmazonOrder.ShippingAddress.PostalCode,
                    FirstName = firstName,
                    LastName = lastName,
                    CountryId = country?.Id,
                    StateProvinceId = stateProvince?.Id,
                };

                // The address is saved first, and the same instance then serves as both billing
                // and shipping address.
                await _addressService.InsertAddressAsync(address);

                order.BillingAddress = address;
                order.ShippingAddress = address;
            }

            #endregion

            #endregion

            #region Process orders

            // Checkout attributes are set to empty strings. The items and an error value are then
            // fetched together by the Amazon order ID.
            order.CheckoutAttributesXml = string.Empty;
            order.CheckoutAttributeDescription = string.Empty;

            (order.OrderItems, order.Error) = await FetchOrderItemsAsync(processAmazonRequest.AmazonOrderId);

            if (debugInfoEnabled)
            {
                var sb = new StringBuilder();
                sb.AppendLine($"Order {processAmazonRequest.AmazonOrderId} items processing:");

                foreach (var item in order.OrderItems)
                {
                    sb.AppendLine(
                        $"Item #{item.OrderItemId} ASIN:{item.ASIN} SellerSKU:{item.SellerSKU} Title:{item.Title}");

                    // Each price is shown as its amount, else its currency code when the amount is
                    // null, else an empty string.
                    var shippingAmount = item.ShippingPrice != null
                        ? item.ShippingPrice.Amount ?? item.ShippingPrice.CurrencyCode ?? ""
                        : "";
                    var itemAmount = item.ItemPrice != null
                        ? item.ItemPrice.Amount ?? item.ItemPrice.CurrencyCode ?? ""
                        : "";
                    sb.AppendLine(
                        $"  QuantityOrdered:{item.QuantityOrdered} ItemPrice:{itemAmount} ShippingPrice:{shippingAmount}");
                    sb.AppendLine($"  Json: {item.ToJson()}");
                }

                await LogMessageAsync(sb.ToString());
            }

            #endregion

            order.CustomerTaxDisplayType = _taxSettings.TaxDisplayType;

            // These accumulators start at zero and are summed across all items in the loop below.
            decimal orderSubTotalInclTax = default;
            decimal orderSubTotalExclTax = default;
            decimal orderShippingTotalInclTax = default;
            decimal orderShippingTotalExclTax = default;

            decimal taxRatesAmount = default;
            decimal orderDiscountAmount = default;

            // Per-item subtotal and shipping pairs come from GetItemPrice and GetShippingPrice.
            // The tax and discount strings are parsed with the invariant culture, so a missing or
            // unparseable amount counts as zero because TryParse leaves the out value at default.
            foreach (var orderItem in order.OrderItems)
            {
                (decimal InclTax, decimal ExclTax) itemSubTotals = GetItemPrice(orderItem);

                orderSubTotalInclTax += itemSubTotals.InclTax;
                orderSubTotalExclTax += itemSubTotals.ExclTax;

                (decimal InclTax, decimal ExclTax) itemShipTotals = GetShippingPrice(orderItem);
                
                orderShippingTotalInclTax += itemShipTotals.InclTax;
                orderShippingTotalExclTax += itemShipTotals.ExclTax;

                decimal.TryParse(orderItem.ItemTax?.Amount, NumberStyles.Any, CultureInfo.InvariantCulture,
                    out var aItemTax);

                decimal.TryParse(orderItem.ShippingTax?.Amount, NumberStyles.Any, CultureInfo.InvariantCulture,
                    out var aShippingTax);

                decimal.TryParse(orderItem.ShippingDiscount?.Amount, NumberStyles.Any, CultureInfo.InvariantCulture,
                    out var aShippingDiscount);

                decimal.TryParse(orderItem.ShippingDiscountTax?.Amount, NumberStyles.Any, CultureInfo.InvariantCulture,
                    out var aShippingDiscountTax);

                decimal.TryParse(orderItem.PromotionDiscount?.Amount, NumberStyles.Any, CultureInfo.InvariantCulture,
                    out var aPromotionDiscount);

                decimal.TryParse(orderItem.PromotionDiscountTax?.Amount, NumberStyles.Any, CultureInfo.InvariantCulture,
                    out var aPromotionDiscountTax);

                // The discount is shipping discount plus promotion discount. The tax is item and
                // shipping tax minus the tax on both discounts, e.g. 2.00 + 0.50 - 0.10 - 0.20 =
                // 2.20.
                orderDiscountAmount += aShippingDiscount + aPromotionDiscount;
                taxRatesAmount += aItemTax + aShippingTax - aShippingDiscountTax - aPromotionDiscountTax;
            }

            order.OrderSubTotalInclTax = orderSubTotalInclTax;
            order.OrderSubTotalExclTax = orderSubTotalExclTax;

            order.OrderShippingTotalInclTax = orderShippingTotalInclTax;
            order.OrderShippingTotalExclTax = orderShippingTotalExclTax;

            order.OrderTaxTotal = taxRatesAmount;
            order.OrderDiscountAmount = orderDiscountAmount;

            // ShipServiceLevel becomes the shipping method name, or "Default" when blank; the
            // computation method system name is the same in both branches.
            if (!string.IsNullOrWhiteSpace(processAmazonRequest.AmazonOrder.ShipServiceLevel))
            {
                order.ShippingMethodName = processAmazonRequest.AmazonOrder.ShipServiceLevel;
                order.ShippingRateComputationMethodSystemName = AmazonConnectorDefaults.SystemName;
            }
            else
            {
                order.ShippingMethodName = "Default";
                order.ShippingRateComputationMethodSystemName = AmazonConnectorDefaults.SystemName;
            }

            // Only the third element of the tuple returned by GetOrderStatuses is used here, as
            // the shipping status.
            var shippingStatus = GetOrderStatuses(processAmazonRequest.AmazonOrder).Item3;

            order.ShippingStatus = shippingStatus;

            order.VatNumber = string.Empty;
            order.TaxRates = string.Empty;

            // OrderTotal is assigned only when Amazon's total amount parses; otherwise it keeps
            // whatever value the new container started with.
            if (decimal.TryParse(processAmazonRequest.AmazonOrder.OrderTotal?.Amount, NumberStyles.Any,
                    CultureInfo.InvariantCulture, out var aOrderTotal))
            {
                order.OrderTotal = aOrderTotal;
            }

            // The total is copied back onto the request so code holding the request can read it
            // after this method returns.
            processAmazonRequest.OrderTotal = order.OrderTotal;

            // The order is never treated as a recurring cart.
            order.IsRecurringShoppingCart = false;

            return order;
        }
    }
}
