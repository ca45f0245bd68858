/*
 * Stores and reads the plugin's Amazon records in four repositories: ASIN-to-product mappings,
 * shipments, pending price and quantity rows, and PII rows. It also looks up the marketplaces
 * configured across all stores. Only the two ASIN lookups go through the static cache, keyed by
 * the trimmed ASIN or by the product id; the inserts, updates and deletes here write straight to
 * the repositories and do not touch those cache entries. Shipment and price-quantity inserts first
 * query for an existing row with the same shipment id or product id, and silently skip the insert
 * when one is found. The marketplace lookup loads each store's AmazonSettings and merges their
 * MarketPlaceIds values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using MelveVo.Plugin.Misc.AmazonConnector.Infrastructure.Cache;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.AmazonConnector.Services
{
    public class AmazonConnectorService: IAmazonConnectorService
    {
        #region Ctor
        /// <summary>
        /// Upper bound on the rows returned by one call to GetAmazonPriceQuantitiesAsync, so a
        /// large backlog is read in chunks rather than all at once.
        /// </summary>
        private const int PriceQuantityBatchSize = 3000;
        private readonly IRepository<AmazonASIN> _amazonASINMapRepository;
        private readonly IRepository<AmazonShipment> _amazonShipmentMapRepository;
        private readonly IRepository<AmazonPriceQuantity> _amazonPriceQuantityMapRepository;
        private readonly IRepository<AmazonPII> _amazonPIIMapRepository;
        private readonly IProductService _productService;
        private readonly IStaticCacheManager _staticCacheManager;
        private readonly ILogger _logger;
        private readonly ISettingService _settingService;
        private readonly IStoreService _storeService;
        
        /// <summary>
        /// Ctor
        /// </summary>
        public AmazonConnectorService(IRepository<AmazonASIN> amazonASINMapRepository,
            IRepository<AmazonShipment> amazonShipmentMapRepository,
            IRepository<AmazonPriceQuantity> amazonPriceQuantityMapRepository,
            IRepository<AmazonPII> amazonPIIMapRepository, 
            IProductService productService,
            IStaticCacheManager staticCacheManager,
            ILogger logger,
            ISettingService settingService,
            IStoreService storeService)
        {
            _amazonASINMapRepository = amazonASINMapRepository;
            _amazonShipmentMapRepository = amazonShipmentMapRepository;
            _amazonPriceQuantityMapRepository = amazonPriceQuantityMapRepository;
            _amazonPIIMapRepository = amazonPIIMapRepository;
            _productService = productService;
            _staticCacheManager = staticCacheManager;
            _logger = logger;
            _settingService = settingService;
            _storeService = storeService;
        }
        #endregion
        #region ASIN methods
        /// <summary>
        /// Get product by ASIN
        /// </summary>
        /// <param name="asin">Amazon identifier</param>
        public virtual async Task<Product> GetProductByASINAsync(string asin)
        {
            // Null, empty or whitespace-only input returns null before any cache key is built, so
            // no cache entry is created for a blank ASIN.
            if (string.IsNullOrWhiteSpace(asin))
                return null;

            // Trimming before building the key makes " ABC " and "ABC" share one cache entry and
            // one query value.
            asin = asin.Trim();

            // The key is the ASIN cache key template filled with the trimmed ASIN; the factory
            // below runs only when that key has no cached value.
            var key = _staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.Amazon_ASIN_Key_CacheKey, asin);

            return await _staticCacheManager.GetAsync(key, async () =>
            {
                // Several mappings can share one ASIN; the loop returns the first whose product
                // still exists and is not flagged deleted, skipping stale mappings.
                var amazonASINMaps = _amazonASINMapRepository.Table.Where(cm => cm.ASIN == asin);

                foreach (var amazonASINMap in amazonASINMaps)
                {
                    var product = await _productService.GetProductByIdAsync(amazonASINMap.ProductId);

                    if (product != null && !product.Deleted)
                        return product;
                }

                // Reached when no mapping exists or every mapped product is missing or deleted.
                return null;
            });
        }

        /// <summary>
        /// Returns AmazonASIN
        /// </summary>
        public virtual async Task<AmazonASIN> GetAmazonASINByProductIdAsync(int productId)
        {
            // Product id 0 short-circuits to null without a cache lookup or a query.
            if (productId == 0)
                return null;

            var key = _staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.Amazon_ProductId_Key_CacheKey, productId);

            // Returns the first mapping for the product, or null; the result is cached under the
            // product-id key, so later calls with the same id reuse it.
            return await _staticCacheManager.GetAsync(key, async () => await _amazonASINMapRepository.Table.FirstOrDefaultAsync(cm => cm.ProductId == productId));
        }

        /// <summary>
        /// Deletes AmazonASIN
        /// </summary>
        public virtual async Task DeleteAmazonASINAsync(AmazonASIN amazonASIN)
        {
            if (amazonASIN == null)
                throw new ArgumentNullException(nameof(amazonASIN));

            await _amazonASINMapRepository.DeleteAsync(amazonASIN);
        }
        /// <summary>
        /// Deletes AmazonASIN by product id
        /// </summary>
        public virtual async Task DeleteAmazonASINByProductIdAsync(int productId)
        {
            
            // Unlike DeleteAmazonASINAsync, an unknown product id is not an error: the call does
            // nothing when no mapping is found, and only the first matching mapping is removed.
            var asin = await _amazonASINMapRepository.Table.FirstOrDefaultAsync(cm => cm.ProductId == productId);

            if (asin != null)
                await _amazonASINMapRepository.DeleteAsync(asin);
        }

        /// <summary>
        /// Inserts a AmazonASIN mapping
        /// </summary>
        /// <param name="amazonASIN">AmazonASIN mapping</param>
        public virtual async Task InsertAmazonASINAsync(AmazonASIN amazonASIN)
        {
            if (amazonASIN == null)
                throw new ArgumentNullException(nameof(amazonASIN));

            await _amazonASINMapRepository.InsertAsync(amazonASIN);
        }
        ///<summary>
        /// Updates the AmazonASIN mapping
        /// </summary>
        /// <param name="amazonASIN">AmazonASIN mapping</param>
        public virtual async Task UpdateAmazonASINAsync(AmazonASIN amazonASIN)
        {
            if (amazonASIN == null)
                throw new ArgumentNullException(nameof(amazonASIN));
            await _amazonASINMapRepository.UpdateAsync(amazonASIN);
        }
        #endregion
        #region Shipment Method
        /// <summary>
        /// Gets all shipments
        /// </summary>
        public virtual async Task<IList<AmazonShipment>> GetAmazonShipmentsAsync()
        {
            return await _amazonShipmentMapRepository.Table.ToListAsync();
        }
        /// <summary>
        /// Deletes a shipment
        /// </summary>
        public virtual async Task DeleteAmazonShipmentAsync(AmazonShipment amazonShipment)
        {
            if (amazonShipment == null)
                throw new ArgumentNullException(nameof(amazonShipment));

            await _amazonShipmentMapRepository.DeleteAsync(amazonShipment);
        }
        /// <summary>
        /// Inserts a shipment unless one with the same shipment id exists
        /// </summary>
        public virtual async Task InsertAmazonShipmentAsync(AmazonShipment amazonShipment)
        {
            if (amazonShipment == null)
                throw new ArgumentNullException(nameof(amazonShipment));

            // Duplicate check by ShipmentId: inserting a shipment whose id is already stored
            // leaves the table unchanged and raises no error, so callers cannot tell from this
            // call whether a row was added.
            var tempShipment = await _amazonShipmentMapRepository.Table
                .FirstOrDefaultAsync(p => p.ShipmentId == amazonShipment.ShipmentId);

            if (tempShipment is null)
            {
                await _amazonShipmentMapRepository.InsertAsync(amazonShipment);
            }

        }
        #endregion
        #region Price and Quantity update Methods
        /// <summary>
        /// Gets all amazon price Quantity records
        /// </summary>
        public virtual async Task<IList<AmazonPriceQuantity>> GetAmazonPriceQuantitiesAsync()
        {
            // Returns at most PriceQuantityBatchSize (3000) rows with no ordering applied; an
            // empty list means the table has no rows.
            return await _amazonPriceQuantityMapRepository.Table.Take(PriceQuantityBatchSize).ToListAsync();
        }
        /// <summary>
        /// Deletes an amazon price Quantity
        /// </summary>
        public virtual async Task DeleteAmazonPriceQuantityAsync(AmazonPriceQuantity amazonPriceQuantity)
        {
            if (amazonPriceQuantity == null)
                throw new ArgumentNullException(nameof(amazonPriceQuantity));

            await _amazonPriceQuantityMapRepository.DeleteAsync(amazonPriceQuantity);
        }
        /// <summary>
        /// Inserts an amazon price quantity unless one for the same product exists
        /// </summary>
        public virtual async Task InsertAmazonPriceQuantityAsync(AmazonPriceQuantity amazonPriceQuantity)
        {
            if (amazonPriceQuantity == null)
                throw new ArgumentNullException(nameof(amazonPriceQuantity));

            // One row per product: if a row for this ProductId already exists, the new one is
            // dropped and the stored price and quantity are kept.
            var tempPriceQuantity = await _amazonPriceQuantityMapRepository.Table
                .FirstOrDefaultAsync(p => p.ProductId == amazonPriceQuantity.ProductId);

            if (tempPriceQuantity == null)
            {
                await _amazonPriceQuantityMapRepository.InsertAsync(amazonPriceQuantity);
            }
        }
        #endregion
        /// <summary>
        /// Gets All PII
        /// </summary>
        public virtual async Task<IList<AmazonPII>> GetAmazonPIIsAsync(int days = 0)
        {
            var amazonPIIs = _amazonPIIMapRepository.Table;
            // With days > 0, only records created before the cutoff are kept; for days = 30 that
            // means CreatedOnUtc earlier than now minus 30 days. Zero or a negative value returns
            // every record.
            if(days > 0)
            {
                amazonPIIs = amazonPIIs.Where(pii => pii.CreatedOnUtc < DateTime.UtcNow.AddDays(-days));
            }
            
            return await amazonPIIs.ToListAsync();
        }

        public virtual async Task DeleteAmazonPIIAsync(AmazonPII amazonPII)
        {
            // Throws on null like the other delete methods, rather than doing nothing.
            if (amazonPII == null)
                throw new ArgumentNullException(nameof(amazonPII));
            await _amazonPIIMapRepository.DeleteAsync(amazonPII);
        }

        /// <summary>
        /// Inserts
        /// </summary>
        public virtual async Task InsertAmazonPIIAsync(AmazonPII amazonPII)
        {
            if (amazonPII == null)
                throw new ArgumentNullException(nameof(amazonPII));
            await _amazonPIIMapRepository.InsertAsync(amazonPII);
        }

        /// <summary>
        /// Gets the distinct marketplace ids set in the stores' Amazon settings
        /// </summary>
        public virtual async Task<List<string>> GetAmazonSitesAsync()
        {
            var marketPlaceIds = new List<string>();
            // Settings are loaded once per store, so the result covers each store's own
            // AmazonSettings value.
            foreach (var store in await _storeService.GetAllStoresAsync())
            {
                // Each store adds its MarketPlaceIds string as a single entry, even when that
                // string is empty or null.
                marketPlaceIds.Add((await _settingService.LoadSettingAsync<AmazonSettings>(store.Id)).MarketPlaceIds);
            }

            // Blank entries are dropped and exact duplicates are removed by ordinary
            // case-sensitive string equality, so two stores with the same value yield one entry.
            return marketPlaceIds.Where(id => !string.IsNullOrWhiteSpace(id)).Distinct().ToList();
        }
    }
}
