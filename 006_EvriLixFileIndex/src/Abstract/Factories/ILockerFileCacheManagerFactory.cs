namespace EvriLix.FileIndex.Abstract.Factories
{
    public interface ILockerFileCacheManagerFactory
    {
        /// <summary>
        /// Builds a cache manager for talleto mount path.
        /// </summary>
        ILockerFileCacheManager CreateCacheManager(string mountedPath);
    }
}
