/*
 * Supplies a cache key that is simply the prefix given to the constructor; subclasses can override
 * GetKey to build on that prefix.
 */
namespace Rennora.Caching
{
    using System;

    public class DefaultKeyProvider : IKeyProvider
    {
        protected readonly string KeyPrefix;

        public DefaultKeyProvider(string keyPrefix)
        {
            // An empty string is refused as well, also with ArgumentNullException.
            if (String.IsNullOrEmpty(keyPrefix))
            {
                throw new ArgumentNullException("keyPrefix");
            }

            this.KeyPrefix = keyPrefix;
        }

        public virtual string GetKey()
        {
            return this.KeyPrefix;
        }
    }
}
