/*
 * Defines cache keys for product SKU and ASIN lookups, along with a string prefix for ASIN keys.
 */
using Nop.Core.Caching;


namespace MelveVo.Plugin.Misc.AmazonConnector.Infrastructure.Cache
{
    /// <summary>
    /// Cache event consumer for nopCommerce caching
    /// </summary>
    public class ModelCacheEventConsumer
    {
        #region Constants

        /// <summary>
        /// Each getter builds a new CacheKey whose single prefix equals its key text.
        /// </summary>
        public static CacheKey Amazon_ProductId_Key_CacheKey => new CacheKey("MelveVo.ProductSku", new[] { "MelveVo.ProductSku" });

        public const string Amazon_ASIN_Pattern_PrefixCacheKey = "MelveVo.AmazonASIN.";
        public static CacheKey Amazon_ASIN_Key_CacheKey => new CacheKey("MelveVo.AmazonASIN", new[] { "MelveVo.AmazonASIN" });

        #endregion


    }
}
