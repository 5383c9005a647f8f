using System;
using System.Runtime.Caching;
using System.Collections.Specialized;

namespace Pelvotor.Nwi.Plugins
{
    // Simple memory cache for use by other plugin code.
    // Based on the MemoryCache class (in System.Runtime.Caching)
    // MemoryCache is thread safe
    // A default entry lifetime can be set.
    internal class GenericCache<TKey, TValue> : MemoryCache
        where TValue : class
    {
        public GenericCache(string name, TimeSpan cacheExpiry, NameValueCollection config = null) : base(name, config)
        {
            _cacheExpiry = cacheExpiry;
        }

        /// <summary>
        /// Every entry expires a fixed time after it is added; Add returns false and keeps the old
        /// value when the key already exists.
        /// </summary>
        public bool Add(TKey key, TValue value)
        {
            // Keys are stored by ToString, so two keys with the same text share one entry, and a
            // null key throws.
            return base.Add(
                key.ToString(),
                value,
                new CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.UtcNow.Add(_cacheExpiry) });
        }

        /// <summary>
        /// Hides the base GetCacheItem and returns the value itself, or null when it is absent,
        /// expired or not a TValue.
        /// </summary>
        new public TValue GetCacheItem(TKey key)
        {
            var keyString = key.ToString();

            try
            {
                // An entry can expire between Contains and the read, hence the null-conditional.
                if (Contains(keyString))
                    return (TValue)base.GetCacheItem(keyString)?.Value;
            }
            catch
            {
                return null;
            }

            return null;
        }

        private readonly TimeSpan _cacheExpiry;
    }
}
