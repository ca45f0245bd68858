/*
 * Resolves an Amazon order item to a shop product, and possibly an attribute combination, by
 * trying lookups in a fixed order: ASIN mapping first, then the seller SKU read as whichever key
 * the settings choose. If nothing matches and the settings allow it, it creates an unpublished
 * virtual product priced from the order line. It can also reuse one shared virtual product. New
 * products are given an ASIN mapping so that later items with the same ASIN are found by the first
 * lookup.
 */
using System;
using System.Threading.Tasks;
using FikaAmazonAPI.AmazonSpApiSDK.Models.Orders;
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using MelveVo.Plugin.Misc.AmazonConnector.Extensions;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Orders;
using System.Globalization;

namespace MelveVo.Plugin.Misc.AmazonConnector.Services
{

    public partial class AmazonProcessingService : IAmazonProcessingService
    {
        /// <summary>
        /// Returns a (product, combination) pair. The product is null when no match exists and
        /// creation is disabled or the product key is ASIN. The combination is set only by the SKU,
        /// MPN and GTIN paths.
        /// </summary>
        private async Task<(Product product, ProductAttributeCombination productAttributeCombination)> FindProductOrAttributeCombinationAsync(FikaAmazonAPI.AmazonSpApiSDK.Models.Orders.OrderItem amazonOrderItem, AmazonSettings amazonSettings)
        {
            // Stays null unless a combination lookup below assigns it.
            ProductAttributeCombination productAttributeCombination = null;

            // A null item yields (null, null) before any lookup or insert.
            if (amazonOrderItem == null)
                return (null, productAttributeCombination);

            string asin = "";
            string sku = "";
            // A blank title falls back to the localized default name, formatted with the order
            // item id.
            string virtualName = string.IsNullOrWhiteSpace(amazonOrderItem.Title) ?
                string.Format(await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.AmazonConnector.Configuration.Models.DefaultVirtualProductName"), amazonOrderItem.OrderItemId) : amazonOrderItem.Title;

            // Both keys are trimmed so stray whitespace from the order data does not defeat the
            // lookups; missing values stay empty.
            if (!string.IsNullOrWhiteSpace(amazonOrderItem.ASIN)) asin = amazonOrderItem.ASIN.Trim();
            if (!string.IsNullOrWhiteSpace(amazonOrderItem.SellerSKU)) sku = amazonOrderItem.SellerSKU.Trim();

            if (!string.IsNullOrWhiteSpace(asin))
            {
                // find product by asin
                var productByAsin = await _amazonConnectorService.GetProductByASINAsync(asin);
                // An ASIN match only has to be non-deleted. It does not go through
                // IsProductWithValidType, unlike the SKU-based matches.
                if (productByAsin != null && !productByAsin.Deleted)
                {
                    if (debugInfoEnabled)
                        await LogMessageAsync($"found product {amazonOrderItem.ASIN} by ASIN={productByAsin.Id}");
                    return (productByAsin, productAttributeCombination);
                }
            }

            // With ASIN as the product key, a failed ASIN lookup ends the search. No SKU lookup is
            // tried and no virtual product is created.
            if (amazonSettings.ProductKey == ProductKey.ASIN)
                return (null, productAttributeCombination);

            if (!string.IsNullOrWhiteSpace(sku))
            {
                switch (amazonSettings.ProductKey)
                {
                    case ProductKey.Id:
                        // The SKU must parse as an integer id. For example "123" looks up product
                        // 123, while "ABC-1" passes null to the type check, which then decides the
                        // case.
                        var foundedByIdProduct = int.TryParse(sku, out int id) ? await _productService.GetProductByIdAsync(id) : null;
                        if (IsProductWithValidType(foundedByIdProduct))
                        {
                            if (debugInfoEnabled)
                                await LogMessageAsync($"found product {sku} by ProductId={foundedByIdProduct.Id}");
                            return (foundedByIdProduct, productAttributeCombination);
                        }
                        break;
                    case ProductKey.Sku:
                        var foundByskuProduct = await _productService.GetProductBySkuAsync(sku);
                        if (IsProductWithValidType(foundByskuProduct))
                        {
                            if (debugInfoEnabled)
                                await LogMessageAsync($"found product {amazonOrderItem.SellerSKU} by SKU={foundByskuProduct.Id}");
                            return (foundByskuProduct, productAttributeCombination);
                        }

                        // attrCombination by sku
                        productAttributeCombination = await _productAttributeService.GetProductAttributeCombinationBySkuAsync(sku);
                        if (productAttributeCombination != null)
                        {
                            // found product
                            var foundProduct = await _productService.GetProductByIdAsync(productAttributeCombination.ProductId);
                            if (IsProductWithValidType(foundProduct))
                            {
                                if (debugInfoEnabled)
                                    await LogMessageAsync($"found product {sku} by SKU attributes ProductId={foundProduct.Id}");
                                return (foundProduct, productAttributeCombination);
                            }
                        }
                        break;
                    case ProductKey.ManufacturerPartNumber:
                        var foundedByMpnProduct = await _productService.GetProductByManufacturerPartNumberAsync(sku);
                        if (IsProductWithValidType(foundedByMpnProduct))
                        {
                            if (debugInfoEnabled)
                                await LogMessageAsync($"found product {sku} by MPN={foundedByMpnProduct.Id}");
                            return (foundedByMpnProduct, productAttributeCombination);
                        }

                        // attrCombination by mpn
                        productAttributeCombination = await _productAttributeService.GetProductAttributeCombinationByManufacturerPartNumberAsync(sku);
                        if (productAttributeCombination != null)
                        {
                            // found product
                            var foundProduct = await _productService.GetProductByIdAsync(productAttributeCombination.ProductId);
                            if (IsProductWithValidType(foundProduct))
                            {
                                if (debugInfoEnabled)
                                    await LogMessageAsync($"found product {sku} by MPN attributes ProductId={foundProduct.Id}");
                                return (foundProduct, productAttributeCombination);
                            }
                        }
                        break;
                    case ProductKey.Gtin:
                        var foundedByGtinProduct = await _productService.GetProductByGtinAsync(sku);
                        if (IsProductWithValidType(foundedByGtinProduct))
                        {
                            if (debugInfoEnabled)
                                await LogMessageAsync($"found product {sku} by GTIN={foundedByGtinProduct.Id}");
                            return (foundedByGtinProduct, productAttributeCombination);
                        }

                        // attrCombination by gtin
                        productAttributeCombination = await _productAttributeService.GetProductAttributeCombinationByGtinAsync(sku);
                        if (productAttributeCombination != null)
                        {
                            // found product
                            var foundProduct = await _productService.GetProductByIdAsync(productAttributeCombination.ProductId);
                            if (IsProductWithValidType(foundProduct))
                            {
                                if (debugInfoEnabled)
                                    await LogMessageAsync($"found product {sku} by GTIN attributes ProductId={foundProduct.Id}");
                                return (foundProduct, productAttributeCombination);
                            }
                        }
                        break;
                    // Any other key value tries no SKU lookup and goes on to the creation rules.
                    default:
                        break;
                }
            }

            // Creation is disabled, so the caller gets no product. Any combination found above is
            // still returned.
            if (amazonSettings.NewProduct == NewProductAdjustment.None) return (null, productAttributeCombination);

            decimal price = 0;

            // Invariant culture with NumberStyles.Any reads "12.50" as 12.5 whatever the server
            // culture is. A null or unparsable amount leaves price at 0.
            decimal.TryParse(amazonOrderItem.ItemPrice?.Amount, NumberStyles.Any, CultureInfo.InvariantCulture, out price);

            // The amount is the line total, so it is divided into a unit price: "30.00" for 3
            // units gives 10. A null or zero quantity skips the division, which avoids dividing by
            // zero.
            if (amazonOrderItem.QuantityOrdered != null)
                if (amazonOrderItem.QuantityOrdered > 0)
                    price = price / (decimal)amazonOrderItem.QuantityOrdered;

            if (amazonSettings.NewProduct == NewProductAdjustment.UseOneVirtualProduct)
            {
                // A fixed ASIN literal replaces the item's own ASIN, so every unmatched item maps
                // to one shared product with a fixed name and zero price.
                asin = "B09LQDVWXZ";
                virtualName = "One virtual product";
                price = 0;
                // found product
                var foundProduct = await _amazonConnectorService.GetProductByASINAsync(asin);
                // Once the shared product exists, it is returned. Only the first unmatched item
                // reaches the insert below, which then maps this fixed ASIN.
                if (foundProduct != null)
                {
                    if (debugInfoEnabled)
                        await LogMessageAsync($"found virtual product by {amazonOrderItem.ASIN} with <ProductId={foundProduct.Id}>");
                    return (foundProduct, productAttributeCombination);
                }
            }

            if (debugInfoEnabled)
                await LogMessageAsync($"trying insert virtual product ASIN={asin}, SKU={sku}, price={price}");

            // The new product uses the item's SKU and the computed name and price. It is a simple
            // product that is not stock-managed and can be shipped.
            Product product = new Product
            {
                Sku = sku,
                Name = virtualName,
                // By default, virtual products are not published.
                Published = false,
                Price = price,
                ProductType = ProductType.SimpleProduct,
                LowStockActivity = LowStockActivity.Nothing,
                ManageInventoryMethod = ManageInventoryMethod.DontManageStock,
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow,
                IsShipEnabled = true,
            };

            // Id is read from product after this insert, both for the log and for the ASIN
            // mapping, so the insert must come first.
            await _productService.InsertProductAsync(product);

            if (debugInfoEnabled)
                await LogMessageAsync($"inserted product Id={product.Id}");

            // Refreshes the stored tier-price and discount flags for the newly inserted product.
            await _productService.UpdateHasTierPricesPropertyAsync(product);
            await _productService.UpdateHasDiscountsAppliedAsync(product);
            
            // Without an ASIN no mapping is written. A later identical item can then match only
            // through the SKU-based keys, or else a further product is created.
            if (!string.IsNullOrWhiteSpace(asin))
            {
                // insert ASIN
                var virtualAsin = new AmazonASIN()
                {
                    ASIN = asin,
                    ProductId = product.Id
                };
                // This mapping is what lets the ASIN lookup at the top, or the shared-product
                // lookup, find this product next time.
                await _amazonConnectorService.InsertAmazonASINAsync(virtualAsin);
                if (debugInfoEnabled)
                    await LogMessageAsync($"inserted ASIN Id = {asin} with ProductId = {product.Id}");
            }

            // The returned combination is whatever the lookups left, so it can be non-null even
            // for a newly created product.
            return (product, productAttributeCombination);
        }
    }
}
