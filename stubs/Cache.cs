// Stand-in for the platform's cache manager and its expiry dependency, over Microsoft.Extensions.Caching.Memory.
using System;
using MelvoZa.Common.Cache.CacheDependency;
using Microsoft.Extensions.Caching.Memory;

namespace MelvoZa.Common.Cache.CacheDependency
{
    /// <summary>
    /// Absolute expiry: at the given instant, or the given span after now.
    /// </summary>
    public class ExpirationCacheDependency
    {
        public ExpirationCacheDependency(TimeSpan expiresIn)
            : this(DateTime.Now.Add(expiresIn))
        {
        }

        public ExpirationCacheDependency(DateTime absoluteExpiration)
        {
            AbsoluteExpiration = absoluteExpiration;
        }

        internal DateTime AbsoluteExpiration { get; private set; }
    }
}

namespace MelvoZa.Cache
{
    /// <summary>
    /// One cache region per instance; values are stored by reference.
    /// </summary>
    public class EDoc2CacheManager
    {
        private readonly MemoryCache _cache = new MemoryCache(new MemoryCacheOptions());

        public EDoc2CacheManager(string name, bool isLocal = false)
        {
        }

        public static string CacheModule
        {
            get { return "local"; }
        }

        public object Get(string key)
        {
            return _cache.Get(key);
        }

        public void Add(string key, object value, ExpirationCacheDependency dependency)
        {
            _cache.Set(key, value, new DateTimeOffset(dependency.AbsoluteExpiration));
        }

        public void Add(string key, object value)
        {
            _cache.Set(key, value);
        }

        public bool ContainsKey(string key)
        {
            object value;
            return _cache.TryGetValue(key, out value);
        }

        public void Remove(string key)
        {
            _cache.Remove(key);
        }

        public void ClearAll()
        {
            _cache.Clear();
        }
    }
}
