/*
 * Hands out one process-wide ICache, built lazily as a Cache over the ASP.NET runtime cache on the
 * first read of the Cache property.
 */
namespace Rennora.Caching
{
    public sealed class CacheManager
    {
        static ICache cache;

        static object syncRoot = new object();

        private CacheManager()
        {
        }

        public static ICache Cache
        {
            get
            {
                if (cache == null)
                {
                    lock (syncRoot)
                    {
                        // Rechecked under the lock so that threads racing past the first check
                        // still create just one instance.
                        if (cache == null)
                        {
                            cache = new Cache();
                        }
                    }
                }

                return cache;
            }
        }
    }
}
