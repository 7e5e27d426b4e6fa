/*
 * Keeps locker cache items in an in-memory folder tree and answers lookups by cloud ID or by
 * relative path. Internal folders are LockerTreeNode objects, and files are LockerTreeLeaf objects
 * held in each node's ChildLeaves. Flat LockerCacheItem arrays are parsed into the tree by
 * splitting each RelativePath and creating any missing folders on the way, and FlattenTree turns
 * the tree back into a flat array. The public methods take _rootReadWriteLock: lookups take the
 * read lock, and changes take the write lock. The bulk operations run on the thread pool through
 * Task.Run. The private static helpers do the recursive work and assume the caller already holds
 * the right lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alphaleonis.Win32.Filesystem;
using Path = Alphaleonis.Win32.Filesystem.Path;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional.Synchronization;
using EvriLix.Data.FileIndex;
using EvriLix.FileIndex.Abstract;
using EvriLix.FileIndex.Internal.Extensions;
using EvriLix.FileIndex.Models;

namespace EvriLix.FileIndex.Internal.Data
{
    /// <summary>
    /// Manages a file tree structure of locker items to enable fast search and retrieval by path or cloud ID.
    /// Each leaf node in the tree represents an actual file.
    /// </summary>
    internal class LockerFileTree : ILockerFileTree
    {
        #region Fields

        /// <summary>
        /// Top of the tree, with an empty name and an empty relative path, so a top-level child's
        /// RelativePath is just its own name; the root itself is never returned by FlattenTree.
        /// </summary>
        public LockerTreeNode Root { get; private set; }

        /// <summary>
        /// Guards traversal and mutation of the tree under Root; the helpers below never lock, so
        /// every entry point must acquire it before calling them.
        /// </summary>
        private readonly ReadWriteLock _rootReadWriteLock = new ReadWriteLock();

        #endregion

        #region Construction

        public LockerFileTree()
        {
            CreateRoot();
        }

        #endregion

        #region Tree Contents I/O

        /// <summary>
        /// Adds the items to whatever is already in the tree and does not clear it first; an item
        /// whose folder and name match an existing entry replaces that entry. Unlike
        /// AddOrUpdateItems, it does not first remove leaves by cloud ID.
        /// </summary>
        public async Task LoadFromItemsArray(LockerCacheItem[] cacheItems)
        {
            if (cacheItems is null)
            {
                throw new ArgumentNullException(nameof(cacheItems));
            }

            // The null check and the empty-array return happen before any lock is taken.
            if (Root is null)
            {
                CreateRoot();
            }

            if (cacheItems.Length == 0)
            {
                return;
            }

            // Parsing can touch many nodes, so it runs on a pool thread and the write lock is
            // taken there rather than on the caller's thread.
            await Task.Run(() =>
            {
                SynchronizedLoadFromItemsArray(cacheItems);
            });
        }

        /// <summary>
        /// Holds the write lock for the whole batch, so readers never see a partly loaded tree.
        /// </summary>
        private void SynchronizedLoadFromItemsArray(LockerCacheItem[] cacheItems)
        {
            using (_rootReadWriteLock.WriteLock())
            {
                ParseCacheItems(Root, cacheItems);
            }
        }

        /// <summary>
        /// Produces the flat form that LoadFromItemsArray accepts, with folders listed as entries
        /// of their own.
        /// </summary>
        public async Task<LockerCacheItem[]> FlattenTree()
        {
            if (Root is null)
            {
                return Array.Empty<LockerCacheItem>();
            }

            return await Task.Run(SynchronizedFlattenTree);
        }

        /// <summary>
        /// Only a read lock is needed because converting nodes and leaves to cache items builds new
        /// objects and leaves the tree unchanged.
        /// </summary>
        private LockerCacheItem[] SynchronizedFlattenTree()
        {
            using (_rootReadWriteLock.ReadLock())
            {
                var destinationList = new List<LockerCacheItem>();

                // The root is not added itself; only its descendants are, in the pre-order
                // described at FlattenTreeNodes.
                FlattenTreeNodes(Root, destinationList);

                return destinationList.ToArray();
            }
        }

        #endregion

        #region CRUD

        /// <summary>
        /// Searches every leaf depth-first and returns the first one with this cloud ID, or null if
        /// there is none; an empty ID returns null without taking the lock.
        /// </summary>
        public LockerTreeLeaf FindLeaf(Guid cloudId)
        {
            if (cloudId.IsEmpty())
            {
                return null;
            }

            using (_rootReadWriteLock.ReadLock())
            {
                // The leaf returned is the object stored in the tree, so changes to it made by the
                // caller are seen by later lookups.
                return TryFindLeafInNode(Root, cloudId, out LockerTreeLeaf leafItem) ? leafItem : null;
            }
        }

        /// <summary>
        /// Returns the matching leaves in tree traversal order rather than in the order of
        /// cloudIds; IDs with no match are left out, so the result can be shorter than the input.
        /// </summary>
        public LockerTreeLeaf[] FindLeaves(Guid[] cloudIds)
        {
            using (_rootReadWriteLock.ReadLock())
            {
                // A working copy, because FindLeavesByIds removes each ID as it is found and stops
                // as soon as the list is empty.
                var cloudIdList = new List<Guid>(cloudIds);
                var foundItems = new List<LockerTreeLeaf>(cloudIds.Length);

                FindLeavesByIds(Root, cloudIdList, foundItems);

                return foundItems.ToArray();
            }
        }

        /// <summary>
        /// Walks the folder segments from the root, then looks for a leaf with the last segment as
        /// its name; a match on a folder of that name is not returned.
        /// </summary>
        public LockerTreeLeaf FindLeafByPath(string path)
        {
            GetPathNodeNames(path, out string[] pathNodes, out string nodeName);

            using (_rootReadWriteLock.ReadLock())
            {
                var pathNode = GetNodeByPath(Root, pathNodes, Guid.Empty);

                // Guid.Empty turns off the parent-locker filter, so a name matches whichever
                // locker it belongs to, and the first match in list order wins.
                return pathNode is not null ? FindChildLeaf(pathNode, nodeName, Guid.Empty) : null;
            }
        }

        /// <summary>
        /// Same walk as FindLeafByPath, but the last segment may name a file or a folder.
        /// </summary>
        public LockerTreeItem FindItemByPath(string path)
        {
            GetPathNodeNames(path, out string[] pathNodes, out string nodeName);

            using (_rootReadWriteLock.ReadLock())
            {
                var pathNode = GetNodeByPath(Root, pathNodes, Guid.Empty);

                // FindChildItem looks at leaves first, so if a file and a folder share the name,
                // the file is returned.
                return pathNode is null ? null : FindChildItem(pathNode, nodeName, Guid.Empty);
            }
        }

        /// <summary>
        /// Returns the direct children of the folder at path, or of the root for a null or empty
        /// path; the result is null when a segment does not exist or names a file.
        /// </summary>
        public LockerTreeItem[] ListItemsOnPath(string path)
        {
            using (_rootReadWriteLock.ReadLock())
            {
                if (string.IsNullOrEmpty(path))
                {
                    return Root.Children;
                }

                string[] splitPath = GetPathNodes(path);
                LockerTreeNode node = GetNodeByPath(Root, splitPath, Guid.Empty);

                return node?.Children;
            }
        }

        /// <summary>
        /// Collects the items below the folder at path, down to recursionDepth levels;
        /// RecursionDepth.None falls back to a single level through ListItemsOnPath.
        /// </summary>
        public LockerTreeItem[] ListItemsOnPathRecursively(string path, int recursionDepth)
        {
            if (recursionDepth == RecursionDepth.None)
            {
                return ListItemsOnPath(path);
            }

            using (_rootReadWriteLock.ReadLock())
            {
                LockerTreeNode node;
                if (!string.IsNullOrEmpty(path))
                {
                    var splitPath = GetPathNodes(path);
                    node = GetNodeByPath(Root, splitPath, Guid.Empty);
                }
                else
                {
                    node = Root;
                }

                if (node is null)
                {
                    return null;
                }

                var resultList = new List<LockerTreeItem>();

                // Starts at depth 0, so the folder's own children are always included, and each
                // further level is added while its depth is no greater than recursionDepth.
                FlattenTreeWithDepthLimit(node, resultList, 0, recursionDepth);

                return resultList.ToArray();
            }
        }

        /// <summary>
        /// Returns the folder node for each prefix of path; for segments a, b and c the result is
        /// the nodes at a, a\b and a\b\c. Every segment must name a folder.
        /// </summary>
        public LockerTreeItem[] GetItemPathNodes(string path)
        {
            if (Root is null)
            {
                return Array.Empty<LockerTreeItem>();
            }

            if (string.IsNullOrEmpty(path))
            {
                return new LockerTreeItem[] { Root };
            }

            string[] pathNodes = GetPathNodes(path);

            return SynchronizedGetItemPathNodes(pathNodes);
        }

        /// <summary>
        /// Any missing segment empties the whole result rather than returning a partial chain.
        /// </summary>
        private LockerTreeItem[] SynchronizedGetItemPathNodes(string[] pathNodes)
        {
            var resultItems = new LockerTreeItem[pathNodes.Length];

            using (_rootReadWriteLock.ReadLock())
            {
                for (int i = 0; i < pathNodes.Length; i++)
                {
                    // Each prefix is walked again from the root, so a path of n segments costs
                    // about n*(n+1)/2 child lookups.
                    var pathToNode = pathNodes.Take(i + 1).ToArray();
                    LockerTreeNode pathNode = GetNodeByPath(Root, pathToNode, Guid.Empty);

                    if (pathNode is null)
                    {
                        // Path not in tree
                        return Array.Empty<LockerTreeItem>();
                    }

                    resultItems[i] = pathNode;
                }
            }

            return resultItems;
        }

        /// <summary>
        /// Inserts one item or replaces it in place, under a single write lock.
        /// </summary>
        public void AddOrUpdateItem(LockerCacheItem item)
        {
            if (Root is null)
            {
                CreateRoot();
            }

            using (_rootReadWriteLock.WriteLock())
            {
                // Removing the old leaf by cloud ID first means a file that has moved or been
                // renamed does not also stay at its old path. Items without a cloud ID are matched
                // by folder and name only.
                if (!item.CloudId.IsEmpty())
                {
                    RemoveLeafFromNode(Root, item.CloudId);
                }

                ParseCacheItemAndPopulateTree(Root, item);
            }
        }

        /// <summary>
        /// The batch form of AddOrUpdateItem; the items are processed on a pool thread.
        /// </summary>
        public async Task AddOrUpdateItems(LockerCacheItem[] items)
        {
            if (Root is null)
            {
                CreateRoot();
            }

            await Task.Run(() =>
            {
                SynchronizedAddOrUpdateItems(items);
            });
        }

        private void SynchronizedAddOrUpdateItems(LockerCacheItem[] items)
        {
            // Built before the lock is taken so the LINQ work does not lengthen the time the write
            // lock is held. The list is consumed by RemoveLeavesByIds.
            var itemsToRemove = items.Where(i => !i.CloudId.IsEmpty())
                                     .Select(i => i.CloudId)
                                     .ToList();

            using (_rootReadWriteLock.WriteLock())
            {
                RemoveLeavesByIds(Root, itemsToRemove);
                ParseCacheItems(Root, items);
            }
        }

        /// <summary>
        /// Removes the first leaf found with this cloud ID; nothing happens if the ID is empty or
        /// not present.
        /// </summary>
        public void RemoveLeaf(Guid cloudId)
        {
            if (Root is null ||
                cloudId.IsEmpty())
            {
                return;
            }

            using (_rootReadWriteLock.WriteLock())
            {
                RemoveLeafFromNode(Root, cloudId);
            }
        }

        /// <summary>
        /// Only the root's direct leaves are checked; placeholders inside folders are left as they
        /// are.
        /// </summary>
        public void RemovePlaceholdersByParentLockerId(Guid parentLockerId)
        {
            if (Root is null)
            {
                return;
            }

            using (_rootReadWriteLock.WriteLock())
            {
                // RemoveAll on the root's leaf list removes every match in one pass under the
                // write lock.
                Root.ChildLeaves.RemoveAll(x => x.ParentLockerId == parentLockerId && x.IsPlaceholder);
            }
        }

        public async Task RemoveLeaves(Guid[] cloudIds)
        {
            if (Root is null)
            {
                return;
            }

            await Task.Run(() =>
            {
                SynchronizedRemoveLeaves(cloudIds);
            });
        }

        /// <summary>
        /// Removes the folders and files whose RelativePath equals one of paths, ignoring case;
        /// removing a folder drops its whole subtree.
        /// </summary>
        public async Task RemoveItemsByPaths(string[] paths)
        {
            if (Root is null)
            {
                return;
            }

            await Task.Run(() =>
            {
                SynchronizedRemoveItemsByPaths(paths);
            });
        }

        /// <summary>
        /// Removes the files of one locker at any depth but leaves their folders in place, even if
        /// they are now empty; PruneTree removes those.
        /// </summary>
        public async Task RemoveLeavesByParentLockerId(Guid parentLockerId)
        {
            if (Root is null)
            {
                return;
            }

            await Task.Run(() =>
            {
                SynchronizedRemoveLeavesByParentLockerId(parentLockerId);
            });
        }

        private void SynchronizedRemoveLeaves(Guid[] cloudIds)
        {
            var itemsToRemove = cloudIds.Where(id => !id.IsEmpty()).ToList();

            using (_rootReadWriteLock.WriteLock())
            {
                RemoveLeavesByIds(Root, itemsToRemove);
            }
        }

        private void SynchronizedRemoveItemsByPaths(string[] paths)
        {
            using (_rootReadWriteLock.WriteLock())
            {
                RemoveItemsByPaths(Root, new List<string>(paths));
            }
        }

        private void SynchronizedRemoveLeavesByParentLockerId(Guid parentLockerId)
        {
            using (_rootReadWriteLock.WriteLock())
            {
                RemoveLeavesByParentLockerId(Root, parentLockerId);
            }
        }

        #endregion

        #region Tree Maintenance

        /// <summary>
        /// Removes empty folders that belong to the given locker, together with empty folders
        /// beneath them in the tree.
        /// </summary>
        public async Task PruneTree(Guid parentLockerId)
        {
            if (Root is null)
            {
                return;
            }

            await Task.Run(() =>
            {
                SynchronizedPruneTree(parentLockerId);
            });
        }

        /// <summary>
        /// Removes empty folders of any locker; Guid.Empty turns off the locker filter in
        /// FindNodesToPrune.
        /// </summary>
        public async Task PruneTree()
        {
            if (Root is null)
            {
                return;
            }

            await Task.Run(() =>
            {
                SynchronizedPruneTree(Guid.Empty);
            });
        }

        private void SynchronizedPruneTree(Guid parentLockerId)
        {
            using (_rootReadWriteLock.WriteLock())
            {
                PruneTreeFromNode(Root, parentLockerId);
            }
        }

        #endregion

        #region Tree Execute Action

        /// <summary>
        /// Calls leafAction on every leaf in the tree, depth-first, on a pool thread.
        /// </summary>
        public async Task ExecuteActionOnLeaves(Action<LockerTreeLeaf> leafAction)
        {
            if (Root is null)
            {
                return;
            }

            await Task.Run(() =>
            {
                SynchronizedExecuteActionOnLeaves(leafAction);
            });
        }

        private void SynchronizedExecuteActionOnLeaves(Action<LockerTreeLeaf> action)
        {
            // The write lock is taken because the action is handed live leaves and may change
            // them; the action must not call back into this tree's locking methods.
            using (_rootReadWriteLock.WriteLock())
            {
                ExecuteActionOnLeaves(Root, action);
            }
        }

        /// <summary>
        /// Calls nodeAction on every folder, children before their parent, and on the root last.
        /// </summary>
        public async Task ExecuteActionOnNodes(Action<LockerTreeNode> nodeAction)
        {
            if (Root is null)
            {
                return;
            }

            await Task.Run(() =>
            {
                SynchronizedExecuteActionOnNodes(nodeAction);
            });
        }

        private void SynchronizedExecuteActionOnNodes(Action<LockerTreeNode> action)
        {
            using (_rootReadWriteLock.WriteLock())
            {
                ExecuteActionOnNodes(Root, action);
                // The recursive helper visits only descendants, so the root is passed to the
                // action separately, after everything beneath it.
                action(Root);
            }
        }

        #endregion

        #region Auxiliary Methods

        /// <summary>
        /// The root has no locker ID or locker name of its own, so folders created directly under
        /// it get the default ParentLockerId from GetOrCreateChildNode.
        /// </summary>
        private void CreateRoot()
        {
            Root = new LockerTreeNode { Name = string.Empty, RelativePath = string.Empty };
        }

        private static void ParseCacheItems(LockerTreeNode root, LockerCacheItem[] cacheItems)
        {
            foreach (LockerCacheItem cacheItem in cacheItems)
            {
                ParseCacheItemAndPopulateTree(root, cacheItem);
            }
        }

        /// <summary>
        /// Places one cache item in the tree: it makes sure its parent folders exist, drops any
        /// folder or file of the same name and locker, and adds the new entry.
        /// </summary>
        private static void ParseCacheItemAndPopulateTree(LockerTreeNode root, LockerCacheItem cacheItem)
        {
            // Get the nodes of the path
            GetPathNodeNames(cacheItem.RelativePath, out string[] pathNodes, out string nodeName);

            // Missing parent folders are created here. Lookups are filtered by the item's locker,
            // but a new folder copies the locker fields from the folder it is created in, not from
            // the item.
            var node = GetOrCreateTreeNode(root, pathNodes, cacheItem.ParentLockerId);

            // A folder of the same name is removed but kept in existingNode, so a folder entry
            // that arrives after its contents keeps those contents.
            LockerTreeNode existingNode = FindChildNode(node, nodeName, cacheItem.ParentLockerId);

            if (existingNode is not null)
            {
                node.ChildNodes.Remove(existingNode);
            }

            // A same-named leaf is removed as well, so a name under one folder and locker holds
            // only the latest entry, whether file or folder.
            LockerTreeLeaf existingLeaf = FindChildLeaf(node, nodeName, cacheItem.ParentLockerId);

            if (existingLeaf is not null)
            {
                node.ChildLeaves.Remove(existingLeaf);
            }

            AddChildItem(node, cacheItem, nodeName, existingNode);
        }

        /// <summary>
        /// For a folder, a new node is built from the cache item and takes over the child lists of
        /// the node it replaces; for a file, a leaf is built and added.
        /// </summary>
        private static void AddChildItem(LockerTreeNode node, LockerCacheItem cacheItem, string nodeName, LockerTreeNode existingNode)
        {
            if (cacheItem.Type == IndexItemType.Folder)
            {
                var newNode = CreateTreeNode(node, nodeName, cacheItem);
                // The null-conditional comparison is false when existingNode is null, so nothing
                // is copied for a folder that is new.
                if (existingNode?.ChildNodes.Count > 0)
                {
                    newNode.ChildNodes.AddRange(existingNode.ChildNodes);
                }

                if (existingNode?.ChildLeaves.Count > 0)
                {
                    newNode.ChildLeaves.AddRange(existingNode.ChildLeaves);
                }

                node.ChildNodes.Add(newNode);
            }
            else
            {
                LockerTreeLeaf newLeaf = cacheItem.ConvertToTreeLeaf(nodeName);
                node.ChildLeaves.Add(newLeaf);
            }
        }

        /// <summary>
        /// Follows pathNodes one folder at a time and returns null as soon as a segment is missing;
        /// an empty array returns the start node.
        /// </summary>
        private static LockerTreeNode GetNodeByPath(LockerTreeNode root, string[] pathNodes, Guid parentLockerId)
        {
            LockerTreeNode currentNode = root;

            foreach (string name in pathNodes)
            {
                currentNode = FindChildNode(currentNode, name, parentLockerId);

                if (currentNode is null)
                {
                    return null;
                }
            }

            return currentNode;
        }

        /// <summary>
        /// Leaves are tried first and nodes only when no leaf matches, so a file wins over a folder
        /// with the same name.
        /// </summary>
        private static LockerTreeItem FindChildItem(LockerTreeNode node, string childName, Guid parentLockerId)
        {
            LockerTreeItem childItem = FindChildLeaf(node, childName, parentLockerId);

            childItem ??= FindChildNode(node, childName, parentLockerId);

            return childItem;
        }

        /// <summary>
        /// Names are compared case-insensitively. An empty parentLockerId, as IsEmpty reports,
        /// matches folders of any locker; otherwise the locker must match too.
        /// </summary>
        private static LockerTreeNode FindChildNode(LockerTreeNode node, string childName, Guid parentLockerId)
        {
            return node.ChildNodes.FirstOrDefault(n => n.Name.EqualsIgnoringCase(childName) &&
                                                       (parentLockerId.IsEmpty() ||
                                                       n.ParentLockerId == parentLockerId));
        }

        private static LockerTreeLeaf FindChildLeaf(LockerTreeNode node, string childName, Guid parentLockerId)
        {
            return node.ChildLeaves.FirstOrDefault(n => n.Name.EqualsIgnoringCase(childName) &&
                                                        (parentLockerId.IsEmpty() ||
                                                        n.ParentLockerId == parentLockerId));

        }

        /// <summary>
        /// Unlike GetNodeByPath this never returns null, because each missing folder on the path is
        /// created along the way.
        /// </summary>
        private static LockerTreeNode GetOrCreateTreeNode(LockerTreeNode root, string[] pathNodes, Guid parentLockerId)
        {
            LockerTreeNode currentNode = root;

            foreach (string name in pathNodes)
            {
                currentNode = GetOrCreateChildNode(currentNode, name, parentLockerId);
            }

            return currentNode;
        }

        /// <summary>
        /// Returns the existing child for this name and locker, or creates and attaches one.
        /// </summary>
        private static LockerTreeNode GetOrCreateChildNode(LockerTreeNode node, string childName, Guid parentLockerId)
        {
            LockerTreeNode existingNode = FindChildNode(node, childName, parentLockerId);

            if (existingNode is not null)
            {
                return existingNode;
            }

            // The new folder copies its parent's locker ID and name, not parentLockerId, so a
            // later lookup for another locker can miss it and create a second folder with the same
            // name.
            var childNode = CreateTreeNode(node, childName, node.ParentLockerId, node.ParentLockerName);

            node.ChildNodes.Add(childNode);

            return childNode;
        }

        /// <summary>
        /// Builds a folder node from a cache item; RelativePath is taken from the parent plus the
        /// name, not from the item, so it always matches where the node sits.
        /// </summary>
        private static LockerTreeNode CreateTreeNode(LockerTreeNode node, string nodeName, LockerCacheItem cacheItem)
        {
            LockerTreeNode newNode = cacheItem.ConvertToTreeNode(nodeName);
            newNode.RelativePath = Path.Combine(node.RelativePath, nodeName);

            return newNode;
        }

        /// <summary>
        /// Builds a plain folder node used for intermediate path segments that have no cache item
        /// of their own.
        /// </summary>
        private static LockerTreeNode CreateTreeNode(LockerTreeNode node, string nodeName, Guid parentLockerId, string parentLockerName)
        {
            var newNode = new LockerTreeNode
            {
                Name = nodeName,
                RelativePath = Path.Combine(node.RelativePath, nodeName),
                ParentLockerId = parentLockerId,
                ParentLockerName = parentLockerName
            };

            return newNode;
        }

        /// <summary>
        /// Separators are normalized by FixPathSeparators before the split, so mixed separators in
        /// the input give the same segments.
        /// </summary>
        private static string[] GetPathNodes(string path)
        {
            path = path.FixPathSeparators();

            return path.Split(Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Splits a path into its nodes and returns the path until the second-to-last node as one variable and the
        /// node name from the last element of the path.
        /// </summary>
        /// <param name="path">Path to split.</param>
        /// <param name="pathNodes">Nodes of the path without the last node.</param>
        /// <param name="nodeName">Name of the last node of the path.</param>
        private static void GetPathNodeNames(string path, out string[] pathNodes, out string nodeName)
        {
            string[] splittedPath = GetPathNodes(path);
            // For segments a, b and c.txt, pathNodes becomes a and b and nodeName becomes c.txt; a
            // single-segment path gives an empty pathNodes, which means the root.
            pathNodes = splittedPath.Copy(0, splittedPath.Length - 1);
            nodeName = splittedPath[splittedPath.Length - 1];
        }

        /// <summary>
        /// Finds the leaf together with the chain of folders leading to it, then removes it from
        /// the folder that holds it.
        /// </summary>
        private static void RemoveLeafFromNode(LockerTreeNode node, Guid cloudId)
        {
            var pathToNode = new Stack<LockerTreeNode>();
            if (!TryFindLeafInNode(node, cloudId, out LockerTreeLeaf childLeaf, pathToNode))
            {
                // Item not found
                return;
            }

            // The stack is filled while the recursion unwinds, so the root is on top; ToArray
            // lists the nodes root first, and Last() is the folder holding the leaf.
            DeleteTreeItem(pathToNode.ToArray(), childLeaf);
        }

        /// <summary>
        /// Pre-order: each folder is written before its contents, and a folder's subfolders come
        /// before its files, so loading the output back meets every folder before the items inside
        /// it.
        /// </summary>
        private static void FlattenTreeNodes(LockerTreeNode current, List<LockerCacheItem> destinationList)
        {
            foreach (LockerTreeNode childNode in current.ChildNodes)
            {
                destinationList.Add(childNode.ConvertToCacheItem());
                FlattenTreeNodes(childNode, destinationList);
            }

            foreach (LockerTreeLeaf childLeaf in current.ChildLeaves)
            {
                destinationList.Add(childLeaf.ConvertToCacheItem());
            }
        }

        /// <summary>
        /// Lists a node's folders, then its files, then goes into each subfolder. With depthLimit
        /// 1, the start node's children (depth 0) and their children (depth 1) are returned, and
        /// depth 2 stops.
        /// </summary>
        private static void FlattenTreeWithDepthLimit(
            LockerTreeNode current,
            List<LockerTreeItem> destinationList,
            int currentDepth,
            int depthLimit)
        {
            // RecursionDepth.Infinite turns off the limit, so the whole subtree is returned.
            if (depthLimit != RecursionDepth.Infinite && currentDepth > depthLimit)
            {
                return;
            }

            foreach (LockerTreeNode childNode in current.ChildNodes)
            {
                destinationList.Add(childNode);
            }

            foreach (LockerTreeLeaf childLeaf in current.ChildLeaves)
            {
                destinationList.Add(childLeaf);
            }

            // A separate loop, so that all direct children come before any grandchildren from the
            // first subfolder.
            foreach (LockerTreeNode childNode in current.ChildNodes)
            {
                FlattenTreeWithDepthLimit(childNode, destinationList, currentDepth + 1, depthLimit);
            }
        }

        #endregion

        #region Tree Traversal Methods 

        /// <summary>
        /// Depth-first search that checks a node's own leaves before going into its folders and
        /// stops at the first match; when pathToNode is given, it records the folders from the
        /// match back up to current.
        /// </summary>
        private static bool TryFindLeafInNode(LockerTreeNode current,
                                              Guid cloudId,
                                              out LockerTreeLeaf childLeaf,
                                              Stack<LockerTreeNode> pathToNode = null)
        {
            foreach (LockerTreeLeaf childItem in current.ChildLeaves)
            {
                if (childItem.CloudId == cloudId)
                {
                    childLeaf = childItem;
                    // Pushed only on success, so after a miss the stack holds nothing from the
                    // branches that were searched.
                    pathToNode?.Push(current);

                    return true;
                }
            }

            foreach (LockerTreeNode childNode in current.ChildNodes)
            {
                if (TryFindLeafInNode(childNode, cloudId, out childLeaf, pathToNode))
                {
                    pathToNode?.Push(current);

                    return true;
                }
            }

            childLeaf = null;

            return false;
        }

        /// <summary>
        /// Removes each ID from cloudIdList as it is found, so the search can end early once all
        /// IDs are found, without walking the rest of the tree.
        /// </summary>
        private static void FindLeavesByIds(LockerTreeNode current, List<Guid> cloudIdList, List<LockerTreeLeaf> foundItems)
        {
            if (cloudIdList.Count == 0)
            {
                return;
            }

            foreach (LockerTreeLeaf childItem in current.ChildLeaves)
            {
                if (cloudIdList.Contains(childItem.CloudId))
                {
                    foundItems.Add(childItem);
                    // List.Remove takes out only the first copy, so an ID given twice can still
                    // match a second leaf with that ID.
                    _ = cloudIdList.Remove(childItem.CloudId);
                }

                if (cloudIdList.Count == 0)
                {
                    return;
                }
            }

            foreach (LockerTreeNode childNode in current.ChildNodes)
            {
                FindLeavesByIds(childNode, cloudIdList, foundItems);

                if (cloudIdList.Count == 0)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Same early-exit pattern as FindLeavesByIds, but matching leaves are taken out of their
        /// folders.
        /// </summary>
        private static void RemoveLeavesByIds(LockerTreeNode current, List<Guid> cloudIdList)
        {
            if (cloudIdList.Count == 0)
            {
                return;
            }

            var leavesToRemove = new List<LockerTreeLeaf>();

            foreach (LockerTreeLeaf childLeaf in current.ChildLeaves)
            {
                if (cloudIdList.Contains(childLeaf.CloudId))
                {
                    leavesToRemove.Add(childLeaf);
                    _ = cloudIdList.Remove(childLeaf.CloudId);
                }

                if (cloudIdList.Count == 0)
                {
                    break;
                }
            }

            // Leaves are removed after the loop because a List cannot be changed while a foreach
            // is enumerating it.
            foreach (LockerTreeLeaf childLeaf in leavesToRemove)
            {
                _ = current.ChildLeaves.Remove(childLeaf);
            }

            if (cloudIdList.Count == 0)
            {
                return;
            }

            foreach (LockerTreeNode childNode in current.ChildNodes)
            {
                RemoveLeavesByIds(childNode, cloudIdList);

                if (cloudIdList.Count == 0)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Matches paths against each item's stored RelativePath, level by level, taking each path
        /// off pathList once it has been matched.
        /// </summary>
        private static void RemoveItemsByPaths(LockerTreeNode current, List<string> pathList)
        {
            if (pathList.Count == 0)
            {
                return;
            }

            // Folders are handled before files and before the recursion, so the subtree of a
            // removed folder is not visited; a path that matches nothing keeps the walk going
            // through the whole tree.
            RemoveNodesByPathsFromNode(current, pathList);
            RemoveLeavesByPathsFromNode(current, pathList);

            if (pathList.Count == 0)
            {
                return;
            }

            // Recurses only into the folders that remain after the removal above.
            foreach (LockerTreeNode childNode in current.ChildNodes)
            {
                RemoveItemsByPaths(childNode, pathList);

                if (pathList.Count == 0)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Compares whole relative paths with an invariant-culture, case-insensitive match; each
        /// path removes at most one folder at this level.
        /// </summary>
        private static void RemoveNodesByPathsFromNode(LockerTreeNode node, List<string> pathList)
        {
            var nodesToRemove = new List<LockerTreeNode>();

            foreach (LockerTreeNode childNode in node.ChildNodes)
            {
                int pathIndex = pathList.FindIndex(p => p.EqualsIgnoringCaseInvariantCulture(childNode.RelativePath));
                if (pathIndex != -1)
                {
                    nodesToRemove.Add(childNode);
                    pathList.RemoveAt(pathIndex);
                }

                if (pathList.Count == 0)
                {
                    break;
                }
            }

            foreach (LockerTreeNode childNode in nodesToRemove)
            {
                _ = node.ChildNodes.Remove(childNode);
            }
        }

        private static void RemoveLeavesByPathsFromNode(LockerTreeNode node, List<string> pathList)
        {
            var itemsToRemove = new List<LockerTreeLeaf>();

            foreach (LockerTreeLeaf childLeaf in node.ChildLeaves)
            {
                int pathIndex = pathList.FindIndex(p => p.EqualsIgnoringCaseInvariantCulture(childLeaf.RelativePath));
                if (pathIndex != -1)
                {
                    itemsToRemove.Add(childLeaf);
                    pathList.RemoveAt(pathIndex);
                }

                if (pathList.Count == 0)
                {
                    break;
                }
            }

            foreach (LockerTreeLeaf childLeaf in itemsToRemove)
            {
                _ = node.ChildLeaves.Remove(childLeaf);
            }
        }

        /// <summary>
        /// Visits the whole tree with no early exit, because any number of leaves can belong to the
        /// locker.
        /// </summary>
        private static void RemoveLeavesByParentLockerId(LockerTreeNode current, Guid parentLockerId)
        {
            var leavesToRemove = new List<LockerTreeLeaf>();

            foreach (LockerTreeLeaf childLeaf in current.ChildLeaves)
            {
                if (childLeaf.ParentLockerId == parentLockerId)
                {
                    leavesToRemove.Add(childLeaf);
                }
            }

            foreach (LockerTreeLeaf childLeaf in leavesToRemove)
            {
                _ = current.ChildLeaves.Remove(childLeaf);
            }

            foreach (LockerTreeNode childNode in current.ChildNodes)
            {
                RemoveLeavesByParentLockerId(childNode, parentLockerId);
            }
        }

        /// <summary>
        /// parentNodePath must list nodes from the root down, as RemoveLeafFromNode builds it, so
        /// that Last() is the folder holding the item.
        /// </summary>
        private static void DeleteTreeItem(LockerTreeNode[] parentNodePath, LockerTreeLeaf item)
        {
            LockerTreeNode topNode = parentNodePath.Last();
            _ = topNode.ChildLeaves.Remove(item);
        }

        /// <summary>
        /// Together with FindNodesToPrune this forms a post-order walk, so folders are emptied from
        /// the bottom up before their parents are checked.
        /// </summary>
        private static void PruneTreeFromNode(LockerTreeNode node, Guid parentLockerId)
        {
            List<LockerTreeNode> emptyNodes = FindNodesToPrune(node, parentLockerId);

            foreach (LockerTreeNode emptyNode in emptyNodes)
            {
                _ = node.ChildNodes.Remove(emptyNode);
            }
        }

        /// <summary>
        /// Prunes each child first, so a folder whose only contents were empty folders is itself
        /// empty when it is checked; for a\b with b empty, b is removed and then a.
        /// </summary>
        private static List<LockerTreeNode> FindNodesToPrune(LockerTreeNode node, Guid parentLockerId)
        {
            var resultNodes = new List<LockerTreeNode>();

            foreach (LockerTreeNode childNode in node.ChildNodes)
            {
                // Descendants are pruned whatever their locker; the locker filter below only
                // decides whether this child itself is removed.
                PruneTreeFromNode(childNode, parentLockerId);

                if (!childNode.IsEmpty())
                {
                    continue;
                }

                // With a non-empty parentLockerId, empty folders of other lockers are kept.
                if (!parentLockerId.IsEmpty() && childNode.ParentLockerId != parentLockerId)
                {
                    continue;
                }

                resultNodes.Add(childNode);
            }

            return resultNodes;
        }

        /// <summary>
        /// Visits a node's own leaves before those of its subfolders.
        /// </summary>
        private static void ExecuteActionOnLeaves(LockerTreeNode current, Action<LockerTreeLeaf> leafAction)
        {
            foreach (LockerTreeLeaf childItem in current.ChildLeaves)
            {
                leafAction(childItem);
            }

            foreach (LockerTreeNode childNode in current.ChildNodes)
            {
                ExecuteActionOnLeaves(childNode, leafAction);
            }
        }

        /// <summary>
        /// Post-order: the action runs on a folder only after it has run on every folder beneath
        /// it, so it can rely on descendants having been handled already.
        /// </summary>
        private static void ExecuteActionOnNodes(LockerTreeNode current, Action<LockerTreeNode> nodeAction)
        {
            foreach (LockerTreeNode childNode in current.ChildNodes)
            {
                ExecuteActionOnNodes(childNode, nodeAction);
                nodeAction(childNode);
            }
        }

        #endregion

        #region Finalization

        /// <summary>
        /// Disposes the lock when the tree is finalized; the null-conditional call skips disposal
        /// if the field is null.
        /// </summary>
        ~LockerFileTree()
        {
            _rootReadWriteLock?.Dispose();
        }

        #endregion
    }
}
