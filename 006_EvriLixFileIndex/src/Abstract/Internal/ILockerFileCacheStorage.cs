/*
 * Declares asynchronous saving and loading of LockerCacheItem arrays to and from a file path.
 */
using System.Threading.Tasks;
using EvriLix.FileIndex.Models;

namespace EvriLix.FileIndex.Abstract.Internal
{
    public interface ILockerFileCacheStorage
    {
        Task SaveToFile(string filePath, LockerCacheItem[] cacheItems);
        Task<LockerCacheItem[]> LoadFromFile(string filePath);
    }
}
