/*
 * Declares a string-keyed cache whose Set overloads differ only in how an entry can be
 * invalidated: by a CacheDependency, by an array of dependency keys, by an absolute or sliding
 * expiration, or by several of these at once with a removal callback.
 */
namespace Rennora.Caching
{
    using System;
    using System.Web.Caching;

    /// <summary>
    /// A key/value cache with optional expirations and dependencies.
    /// </summary>
    public interface ICache
    {
        object this[string key] { get; set; }

        object Get(string key);

        void Set(string key, object value);

        void Set(string key, object value, CacheDependency dependencies);

        void Set(string key, object value, DateTime absoluteExpiration);

        void Set(string key, object value, TimeSpan slidingExpiration);

        void Set(string key, object value, string[] dependencyKeys);

        void Set(string key, object value, string[] dependencyKeys, DateTime absoluteExpiration, TimeSpan slidingExpiration);

        void Set(string key, object value, string[] dependencyKeys, DateTime absoluteExpiration, TimeSpan slidingExpiration, CacheItemRemovedCallback onRemoveCallback);

        /// <summary>
        /// This widest overload takes the same argument list as System.Web.Caching.Cache.Insert.
        /// </summary>
        void Set(string key, object value, CacheDependency dependencies, DateTime absoluteExpiration, TimeSpan slidingExpiration, CacheItemRemovedCallback onRemoveCallback);

        object Remove(string key);
    }
}
