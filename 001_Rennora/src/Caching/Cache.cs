namespace Rennora.Caching
{
    using System;
    using System.Web;
    using System.Web.Caching;

    /// <summary>
    /// Cache backed by the ASP.NET runtime cache.
    /// </summary>
    public class Cache : ICache
    {
        // Just a simple wrapper class over HttpRuntime.Cache
        static volatile HttpRuntime httpRuntime;

        static object syncRoot = new object();

        public Cache()
        {
            // Every instance shares one HttpRuntime, created at most once.
            EnsureHttpRuntime();
        }

        protected static System.Web.Caching.Cache InternalCache
        {
            // All instances read and write the same application-wide cache.
            get { return HttpRuntime.Cache; }
        }

        private static void EnsureHttpRuntime()
        {
            // Double-checked locking: the outer test avoids the lock once the runtime exists, and
            // the inner test stops two threads from both creating it.
            if (httpRuntime == null)
            {
                lock (syncRoot)
                {
                    if (httpRuntime == null)
                    {
                        httpRuntime = new HttpRuntime();
                    }
                }
            }
        }

        /// <summary>
        /// An indexer which allows for easy caching and retrieving of HttpCache items.
        /// </summary>
        public object this[string key]
        {
            get 
            { 
                return Get(key); 
            }

            set 
            { 
                Set(key, value); 
            }
        }

        public object Get(string key)
        {
            // Returns null when the key is absent or the item has expired.
            return InternalCache.Get(key);
        }

        public void Set(string key, object value)
        {
            // Insert replaces any item already stored under the key.
            InternalCache.Insert(key, value);
        }

        public void Set(string key, object value, CacheDependency dependencies)
        {
            InternalCache.Insert(key, value, dependencies);
        }

        public void Set(string key, object value, DateTime absoluteExpiration)
        {
            // Sliding expiration is switched off here because Insert rejects an item with both
            // kinds of expiration.
            Set(key, value, null, absoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration);
        }

        public void Set(string key, object value, TimeSpan slidingExpiration)
        {
            // Absolute expiration is switched off here for the same reason.
            Set(key, value, null, System.Web.Caching.Cache.NoAbsoluteExpiration, slidingExpiration);
        }

        /// <summary>
        /// Adds the specified cache item with dependencies.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="dependencyKeys"></param>
        public void Set(string key, object value, string[] dependencyKeys)
        {
            Set(key, value, dependencyKeys, System.Web.Caching.Cache.NoAbsoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration);
        }

        /// <summary>
        /// Adds the specified cache item with dependencies and expiration policies.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="dependencyKeys"></param>
        /// <param name="absoluteExpiration"></param>
        /// <param name="slidingExpiration"></param>
        public void Set(string key, object value, string[] dependencyKeys, DateTime absoluteExpiration, TimeSpan slidingExpiration)
        {
            Set(key, value, dependencyKeys, absoluteExpiration, slidingExpiration, null);
        }

        /// <summary>
        /// Adds the specified cache item with dependencies, expiration policies, and a removal callback.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="dependencyKeys"></param>
        /// <param name="absoluteExpiration"></param>
        /// <param name="slidingExpiration"></param>
        /// <param name="onRemoveCallback"></param>
        public void Set(string key, object value, string[] dependencyKeys, DateTime absoluteExpiration, TimeSpan slidingExpiration, CacheItemRemovedCallback onRemoveCallback)
        {
            // The null argument means no file dependencies. The item depends only on the listed
            // cache keys and is removed when one of them changes or is removed.
            Set(key, value, new CacheDependency(null, dependencyKeys), absoluteExpiration, slidingExpiration, onRemoveCallback);
        }

        /// <summary>
        /// Adds the specified cache item with dependencies, expiration policies, and a removal callback at normal priority.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="dependencies"></param>
        /// <param name="absoluteExpiration"></param>
        /// <param name="slidingExpiration"></param>
        /// <param name="onRemoveCallback"></param>
        public void Set(string key, object value, CacheDependency dependencies, DateTime absoluteExpiration, TimeSpan slidingExpiration, CacheItemRemovedCallback onRemoveCallback)
        {
            // Passing both an absolute and a sliding expiration makes Insert throw
            // ArgumentException.
            InternalCache.Insert(key, value, dependencies, absoluteExpiration, slidingExpiration, System.Web.Caching.CacheItemPriority.Normal, onRemoveCallback);
        }

        /// <summary>
        /// Removes the specified cache item and returns it to the caller if it exists.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public object Remove(string key)
        {
            // Returns null when no item has this key.
            return InternalCache.Remove(key);
        }
    }
}
