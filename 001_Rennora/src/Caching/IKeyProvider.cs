namespace Rennora.Caching
{
    /// <summary>
    /// Supplies the cache key under which a component stores its items.
    /// </summary>
    public interface IKeyProvider
    {
        string GetKey();
    }
}
