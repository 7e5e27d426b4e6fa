/*
 * Declares the in-memory locker tree, whose nodes and leaves hang from Root and are looked up by
 * cloud id or by path within the locker. Contents load from, and flatten back to, LockerCacheItem
 * arrays, the same form the cache storage saves and loads. Items are then edited with
 * add-or-update calls and removed by cloud id, path or parent locker id.
 */
using System;
using System.Threading.Tasks;
using EvriLix.FileIndex.Models;

namespace EvriLix.FileIndex.Abstract
{
    /// <summary>
    /// Locker index tree abstraction.
    /// </summary>
    public interface ILockerFileTree
    {
        LockerTreeNode Root { get; }

        Task LoadFromItemsArray(LockerCacheItem[] cacheItems);

        Task<LockerCacheItem[]> FlattenTree();

        LockerTreeLeaf FindLeaf(Guid cloudId);

        LockerTreeLeaf[] FindLeaves(Guid[] cloudIds);

        LockerTreeLeaf FindLeafByPath(string path);

        LockerTreeItem FindItemByPath(string path);

        LockerTreeItem[] ListItemsOnPath(string path);

        LockerTreeItem[] ListItemsOnPathRecursively(string path, int recursionDepth);

        LockerTreeItem[] GetItemPathNodes(string path);

        void AddOrUpdateItem(LockerCacheItem item);

        Task AddOrUpdateItems(LockerCacheItem[] items);

        void RemoveLeaf(Guid cloudId);

        void RemovePlaceholdersByParentLockerId(Guid parentLockerId);

        Task RemoveLeaves(Guid[] cloudIds);

        Task RemoveItemsByPaths(string[] paths);

        Task RemoveLeavesByParentLockerId(Guid parentLockerId);

        Task PruneTree();

        /// <summary>
        /// This overload of PruneTree is scoped to a single parent locker id.
        /// </summary>
        Task PruneTree(Guid parentLockerId);

        Task ExecuteActionOnLeaves(Action<LockerTreeLeaf> action);

        Task ExecuteActionOnNodes(Action<LockerTreeNode> nodeAction);
    }
}
