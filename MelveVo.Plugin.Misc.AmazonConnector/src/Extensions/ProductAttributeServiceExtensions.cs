/*
 * Adds two lookups to the product attribute service that find an attribute combination by
 * manufacturer part number or by GTIN. Neither uses the service it extends. Each resolves the
 * combination repository from the engine container, trims the argument and returns the lowest-Id
 * match, or null.
 */
using Nop.Core.Domain.Catalog;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Catalog;
using System.Linq;
using System.Threading.Tasks;


namespace MelveVo.Plugin.Misc.AmazonConnector.Extensions
{
    /// <summary>
    /// Extension methods for Nop.Services.Catalog.IProductAttributeService 
    /// </summary>
    public static class ProductAttributeServiceExtensions
    {
        public static async Task<ProductAttributeCombination> GetProductAttributeCombinationByManufacturerPartNumberAsync(this IProductAttributeService productAttributeService, string manufacturerPartNumber)
        {

            // Null or empty input returns null without a query. Whitespace-only input gets past
            // this check and is searched as an empty string.
            if (string.IsNullOrEmpty(manufacturerPartNumber))
                return null;

            manufacturerPartNumber = manufacturerPartNumber.Trim();

            // Ordering by Id means that when several combinations share the value, the oldest row
            // is returned.
            var query = EngineContext.Current.Resolve<IRepository<ProductAttributeCombination>>().Table.OrderBy(o => o.Id);
            return await query.FirstOrDefaultAsync(f => f.ManufacturerPartNumber == manufacturerPartNumber);
        }

        public static async Task<ProductAttributeCombination> GetProductAttributeCombinationByGtinAsync(this IProductAttributeService productAttributeService, string gtin)
        {

            if (string.IsNullOrEmpty(gtin))
                return null;

            gtin = gtin.Trim();

            var query = EngineContext.Current.Resolve<IRepository<ProductAttributeCombination>>().Table.OrderBy(o => o.Id);
            return await query.FirstOrDefaultAsync(f => f.Gtin == gtin);
        }

    }
}
