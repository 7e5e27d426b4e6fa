/*
 * Builds locker file trees and moves them to and from disk. A tree can start empty, come from an
 * in-memory item array, or come from items read through the cache storage. Saving flattens the
 * tree, sorts the items and writes them after making sure the target folder exists. The loader
 * keeps no tree itself; callers own every tree it returns.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using EvriLix.SystemBase.Abstract;
using EvriLix.FileIndex.Models;
using EvriLix.FileIndex.Abstract;
using EvriLix.FileIndex.Abstract.Internal;
using EvriLix.FileIndex.Internal.Data;


namespace EvriLix.FileIndex.Internal.Cache
{
    internal class LockerFileCacheLoader : ILockerFileCacheLoader
    {
        private readonly ILockerFileCacheStorage _lockerFileCacheStorage;
        private readonly IFileSystem _fileSystem;

        public LockerFileCacheLoader(
            ILockerFileCacheStorage lockerFileCacheStorage,
            IFileSystem fileSystem
        )
        {
            _lockerFileCacheStorage = lockerFileCacheStorage;
            _fileSystem = fileSystem;
        }

        public ILockerFileTree LoadEmptyFileTree()
        {
            return new LockerFileTree();
        }

        public async Task<ILockerFileTree> LoadTreeFromItemArray(LockerCacheItem[] items)
        {
            var lockerFileTree = new LockerFileTree();
            await lockerFileTree.LoadFromItemsArray(items);
            return lockerFileTree;
        }

        public async Task<ILockerFileTree> LoadTreeFromFile(string filePath)
        {
            var cachedIndex = await _lockerFileCacheStorage.LoadFromFile(filePath);
            var lockerFileTree = new LockerFileTree();
            await lockerFileTree.LoadFromItemsArray(cachedIndex);
            return lockerFileTree;
        }

        public async Task SaveTreeToFile(ILockerFileTree lockerFileTree, string filePath)
        {
            var items = await lockerFileTree.FlattenTree();
            // Sorting runs on the thread pool and compares relative paths case-insensitively with
            // the invariant culture, so the saved order does not depend on the current culture;
            // for example "b", "A/x" and "a" are written as "a", "A/x", "b".
            items = await Task.Run(() => items.OrderBy(i => i.RelativePath, StringComparer.InvariantCultureIgnoreCase)
                .ToArray());

            EnsureStorageFolderExists(filePath);
            await _lockerFileCacheStorage.SaveToFile(filePath, items);
        }

        private void EnsureStorageFolderExists(string filePath)
        {
            // Only the parent folder of the index file is created, and only when it is missing; an
            // existing folder is left as is.
            var cacheFolder = SystemBase.IO.GetParent(filePath);

            if (_fileSystem.PathExists(cacheFolder)) return;
            SystemBase.IO.CreateDirectory(cacheFolder);
        }
    }
}
