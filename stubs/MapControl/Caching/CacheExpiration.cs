// Part of the stand-in for the map control's tile caches: when an entry set with the given
// options expires.
using System;
using Microsoft.Extensions.Caching.Distributed;

namespace MapControl.Caching
{
    internal static class CacheExpiration
    {
        internal static DateTimeOffset Of(DistributedCacheEntryOptions options)
        {
            DateTimeOffset now = DateTimeOffset.UtcNow;
            return options?.AbsoluteExpiration
                ?? now + (options?.AbsoluteExpirationRelativeToNow ?? options?.SlidingExpiration ?? TileImageLoader.DefaultCacheExpiration);
        }
    }
}
