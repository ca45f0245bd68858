/*
 * Adds two lookups to IProductService, one by manufacturer part number and one by GTIN. Both
 * ignore the service instance and query the product repository resolved from EngineContext. They
 * return null for a null or empty argument, trim the argument, and match it exactly against
 * non-deleted products.
 */
using Nop.Core.Domain.Catalog;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Catalog;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.AmazonConnector.Extensions
{
    public static class ProductServiceExtensions
    {
        public async static Task<Product> GetProductByManufacturerPartNumberAsync(this IProductService productService, string manufacturerPartNumber)
        {
            if (string.IsNullOrEmpty(manufacturerPartNumber))
                return null;

            manufacturerPartNumber = manufacturerPartNumber.Trim();

            // Ordering by Id makes the result stable when several products share the value,
            // because the lowest Id wins. The lookup returns null when no product matches.
            return await EngineContext.Current.Resolve<IRepository<Product>>().Table.OrderBy(w => w.Id).FirstOrDefaultAsync(w => !w.Deleted &&
                (w.ManufacturerPartNumber == manufacturerPartNumber));
        }

        public async static Task<Product> GetProductByGtinAsync(this IProductService productService, string gtin)
        {
            if (string.IsNullOrEmpty(gtin))
                return null;

            gtin = gtin.Trim();

            // Same rule as the part-number lookup: a GTIN shared by several products returns the
            // one with the lowest Id.
            return await EngineContext.Current.Resolve<IRepository<Product>>().Table.OrderBy(w => w.Id).FirstOrDefaultAsync(w => !w.Deleted &&
                (w.Gtin == gtin));
        }
    }
}
