/*
 * Reads and writes arrays of cache items as protobuf data in a single file, running serialization
 * on the thread pool. Saving goes through File.Create, which replaces any existing contents. Each
 * stream stays open until the background work has finished.
 */
using System.Threading.Tasks;
using EvriLix.SystemBase.Utils;
using EvriLix.FileIndex.Models;
using EvriLix.FileIndex.Abstract.Internal;

using Alphaleonis.Win32.Filesystem;
using File = Alphaleonis.Win32.Filesystem.File;

namespace EvriLix.FileIndex.Internal.Cache
{
    [AppScope(Scope.Process, lazy: true)]
    internal class LockerFileCacheStorage : ILockerFileCacheStorage
    {
        public async Task SaveToFile(string filePath, LockerCacheItem[] cacheItems)
        {
            using var fileStream = File.Create(filePath);
            await Task.Run(() => ProtoBuf.Serializer.Serialize(fileStream, cacheItems));
        }

        public async Task<LockerCacheItem[]> LoadFromFile(string filePath)
        {
            using var fileStream = File.OpenRead(filePath);
            var cacheItems = await Task.Run(() =>
                ProtoBuf.Serializer.Deserialize<LockerCacheItem[]>(fileStream));
            return cacheItems;
        }
    }
}
