using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using MelveVo.Plugin.Misc.AmazonConnector.Infrastructure.Cache;
using Nop.Core.Caching;
using Nop.Services.Caching;

namespace MelveVo.Plugin.Misc.AmazonConnector.Services.Caching;

/// <summary>
/// Represents a cache event consumer for Amazon Identification Numbers (ASINs).
/// </summary>
public class AmazonASINEventConsumer : CacheEventConsumer<AmazonASIN>
{
    /// <summary>
    /// Clears the cache for the specified Amazon ASIN entity.
    /// </summary>
    /// <param name="entity">The Amazon ASIN entity for which to clear the cache.</param>
    protected override async Task ClearCacheAsync(AmazonASIN entity)
    {
        await RemoveByPrefixAsync(ModelCacheEventConsumer.Amazon_ASIN_Pattern_PrefixCacheKey);
    }
}
