/*
 * Keeps one locker's file tree in memory and persists it to an index file under the mounted path.
 * Trees loaded from disk or built from locker listings are assembled in a local variable and then
 * swapped into the shared field with Interlocked.Exchange, so readers see either the old tree or
 * the finished new one. Queries return null or empty results before any tree exists, while
 * mutating calls throw FileIndexOperationException. Every mutation sets a volatile flag, and the
 * total size is recomputed lazily on the next size query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Data.Models;
using EvriLix.Data.Models.Cloud;
using EvriLix.SystemBase.Abstract;
using EvriLix.FileIndex.Internal.Extensions;
using EvriLix.FileIndex.Models;
using EvriLix.FileIndex.Abstract;
using EvriLix.FileIndex.Abstract.Internal;
using EvriLix.FileIndex.Exceptions;
using EvriLix.FileIndex.Internal.Data;
using EvriLix.FileIndex.Internal.Helpers;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Enums;
using EvriLix.Core.Extensions;


namespace EvriLix.FileIndex.Internal.Cache
{
    /// <summary>
    /// Owns talleto's file tree and mirrors it to an index file inside the mounted locker. The
    /// tree stays null until it is initialized, loaded or populated.
    /// </summary>
    internal class LockerFileCacheManager : ILockerFileCacheManager
    {
        /// <summary>
        /// Applied to the whole tree by SetInitialFileStatus: files are marked uploaded and the
        /// locker synced.
        /// </summary>
        private const FileStatus INITIAL_FILE_STATUS = FileStatus.Uploaded;
        private const LockerStatus INITIAL_LOCKER_STATUS = LockerStatus.Synced;
        /// <summary>
        /// Combined with the mounted path on both load and save, so both operations target the same
        /// file.
        /// </summary>
        private const string PATH_TO_INDEX_FILE_IN_LOCKER = ".nlsync\\app\\index.proto";

        private readonly string _mountedPath;
        private readonly IFileSystem _fileSystem;
        private readonly ILockerFileCacheLoader _lockerFileCacheLoader;
        private readonly ICloudFileStatusHandler _cloudFileStatusHandler;
        
        /// <summary>
        /// Null until InitializeNew, LoadIndexFromCache or a populate call runs; those methods
        /// replace it as a whole rather than editing it in place.
        /// </summary>
        private ILockerFileTree? _lockerFileTree;

        /// <summary>
        /// Cached total from the last recalculation; it is valid only while the flag below is
        /// false.
        /// </summary>
        private long _treeSize;
        /// <summary>
        /// Volatile so that a flag set by a mutation on one thread is seen by a size query on
        /// another.
        /// </summary>
        private volatile bool _treeSizeUpdateNeeded;

        public LockerFileCacheManager(
            string mountedPath,
            IFileSystem fileSystem,
            ILockerFileCacheLoader lockerFileCacheLoader,
            ICloudFileStatusHandler cloudFileStatusHandler
        )
        {
            _mountedPath = mountedPath;
            _lockerFileCacheLoader = lockerFileCacheLoader;
            _cloudFileStatusHandler = cloudFileStatusHandler;
            _fileSystem = fileSystem;
        }

        public void InitializeNew()
        {
            // A fresh empty tree has size zero, so the cached value is set directly and no
            // recalculation is requested.
            Interlocked.Exchange(ref _lockerFileTree, new LockerFileTree());
            _treeSize = 0;
            _treeSizeUpdateNeeded = false;
        }

        public async Task LoadIndexFromCache()
        {
            var pathToCachedIndex = SystemBase.IO.PathCombine(_mountedPath, PATH_TO_INDEX_FILE_IN_LOCKER);
            if (!_fileSystem.FileExists(pathToCachedIndex))
            {
                // index files is not present, index will be populated later anyway
                InitializeNew();
                return;
            }
            
            // The tree is loaded before the swap, so a failure while reading or parsing propagates
            // to the caller and leaves the previous tree in place.
            var tempLockerFileTree = await _lockerFileCacheLoader.LoadTreeFromFile(pathToCachedIndex);
            
            Interlocked.Exchange(ref _lockerFileTree, tempLockerFileTree);
            
            // The loaded tree's total is not known here, so it is marked for recalculation on the
            // next size query.
            _treeSizeUpdateNeeded = true;
        }

        public async Task SaveIndexToFile()
        {
            if (_lockerFileTree == null)
            {
                throw new FileIndexOperationException("FileIndex has not been initialized yet!");
            }

            // The index lives inside the mount, so a missing mount path fails with
            // FileIndexOperationException before the loader would try to create the index folder.
            if (!_fileSystem.PathExists(_mountedPath))
            {
                throw new FileIndexOperationException("Mount path does not exist!");
            }

            var pathToIndex = SystemBase.IO.PathCombine(_mountedPath, PATH_TO_INDEX_FILE_IN_LOCKER);

            await _lockerFileCacheLoader.SaveTreeToFile(_lockerFileTree, pathToIndex);
        }

        public IndexFile? FindItemByPath(string path)
        {
            if (_lockerFileTree == null)
            {
                return null;
            }
            // A path that is not in the tree yields null, the same as an uninitialized tree.
            var item = _lockerFileTree.FindItemByPath(path);

            if (item == null)
            {
                return null;
            }
            
            return item.ConvertToIndexFile();
        }

        public IndexFile[] ListItemsOnPath(string path)
        {
            if (_lockerFileTree == null)
            {
                return Array.Empty<IndexFile>();
            }
            return ConvertTreeItemsToIndexFiles(_lockerFileTree.ListItemsOnPath(path));
        }

        public IndexFile[] ListItemsOnPathRecursively(string path, int recursionDepth)
        {
            if (_lockerFileTree == null)
            {
                return Array.Empty<IndexFile>();
            }
            return ConvertTreeItemsToIndexFiles(_lockerFileTree.ListItemsOnPathRecursively(path, recursionDepth));
        }

        public async Task<long> GetTotalTreeSize()
        {
            if (_lockerFileTree == null)
            {
                return 0;
            }

            // The full fence before the flag read keeps that read from moving ahead of earlier
            // memory operations on this thread.
            Thread.MemoryBarrier();

            if (!_treeSizeUpdateNeeded)
            {
                return _treeSize;
            }

            // The recalculated total is cached and the flag cleared, so later calls with no
            // mutation in between return the stored value without walking the tree again.
            _treeSize = await LockerTreeHelper.RecalculateTreeNodeSizes(_lockerFileTree);
            _treeSizeUpdateNeeded = false;

            return _treeSize;
        }

        public async Task PopulateIndexFromLockerContents(IndexFile[] lockerContents, LockerStatus lockerStatus)
        {
            // Building the tree and recalculating folder statuses both happen on the temporary
            // tree, so the shared field never holds a tree whose folder statuses are not yet set
            // for the given locker status.
            var cacheItems = ConvertIndexFilesToCacheItem(lockerContents);

            var tempLockerFileTree = await _lockerFileCacheLoader.LoadTreeFromItemArray(cacheItems);
            
            await _cloudFileStatusHandler.RecalculateFolderStatuses(tempLockerFileTree, lockerStatus);

            Interlocked.Exchange(ref _lockerFileTree, tempLockerFileTree);
            
            _treeSizeUpdateNeeded = true;
        }

        public async Task PopulateIndexFromLockerContents(RalveRiaFileInfo[] lockerContents, LockerStatus lockerStatus)
        {
            // Follows the same flow as the IndexFile overload; only the conversion of each cloud
            // file info into a cache item differs.
            var cacheItems = lockerContents.Convert(x => x.ConvertRalveRiaFileInfoToCacheItem());

            var tempLockerFileTree = await _lockerFileCacheLoader.LoadTreeFromItemArray(cacheItems);

            await _cloudFileStatusHandler.RecalculateFolderStatuses(tempLockerFileTree, lockerStatus);

            Interlocked.Exchange(ref _lockerFileTree, tempLockerFileTree);
            _treeSizeUpdateNeeded = true;
        }

        public async Task ProcessIndexChanges(LockerFileChanges changes)
        {
            if (_lockerFileTree == null)
            {
                throw new FileIndexOperationException("FileIndex has not been initialized yet!");
            }

            // Additions, updates and removals are applied in that order, and an empty group is
            // skipped; for 2 added, 0 updated and 1 removed file, only the addition and removal
            // steps run.
            if (changes.AddedFiles.Length != 0)
            {
                await HandleAdditionsAsync(_lockerFileTree, changes.AddedFiles);
            }

            if (changes.UpdatedFiles.Length != 0)
            {
                await HandleUpdatesAsync(_lockerFileTree, changes.UpdatedFiles);
            }

            if (changes.RemovedFiles.Length != 0)
            {
                await HandleRemovalsAsync(_lockerFileTree, changes.RemovedFiles);
            }

            _treeSizeUpdateNeeded = true;
        }

        public async Task<IndexFile[]> ProcessFileIconChanges(FileIconChanges[] fileIconChanges)
        {
            if (_lockerFileTree == null)
            {
                throw new FileIndexOperationException("FileIndex has not been initialized yet!");
            }

            var updatedFiles = new List<IndexFile>(fileIconChanges.Length);
            // The tree walk runs on the thread pool and fills the list there; the list is read
            // only after the await completes, so it needs no locking.
            await Task.Run(() => ProcessFileIconChanges(_lockerFileTree, fileIconChanges, updatedFiles));

            _treeSizeUpdateNeeded = true;

            return updatedFiles.ToArray();
        }

        private static void ProcessFileIconChanges(
            ILockerFileTree lockerFileTree,
            FileIconChanges[] fileIconChanges,
            List<IndexFile> updatedFiles
        )
        {
            // This method will check every input ID  if that ID is already present on the tree, if it's not, it will move on
            foreach (var iconChange in fileIconChanges)
            {
                // When CloudID is empty the leaf is looked up by relative path; otherwise it is
                // looked up by ID.
                var leaf = iconChange.CloudID.IsEmpty()
                    ? lockerFileTree.FindLeafByPath(iconChange.RelativePath)
                    : lockerFileTree.FindLeaf(iconChange.CloudID);

                // For 3 changes where one leaf is not found, only 2 files are updated and
                // returned.
                if (leaf is not null)
                {
                    leaf.Icon = iconChange.IconData;
                    leaf.ThumbnailSet = true;

                    updatedFiles.Add(leaf.ConvertToIndexFile());
                }
            }
        }

        private static async Task HandleAdditionsAsync(ILockerFileTree lockerFileTree, IndexFile[] addedFiles)
        {
            // Additions and updates go through the same tree call; the only difference is the
            // change group they came from.
            await lockerFileTree.AddOrUpdateItems(addedFiles.SelectToArray(f => f.ConvertToCacheItem()));
        }

        private static async Task HandleUpdatesAsync(ILockerFileTree lockerFileTree, IndexFile[] updatedFiles)
        {
            await lockerFileTree.AddOrUpdateItems(updatedFiles.SelectToArray(f => f.ConvertToCacheItem()));
        }

        private static async Task HandleRemovalsAsync(ILockerFileTree lockerFileTree, IndexFile[] removedFiles)
        {
            // on local disk changes we receive full paths
            // in library, removal by ID is preferred (when we have an ID)
            var regularIndexItems = new List<IndexFile>();
            var itemsWithoutIds = new List<IndexFile>();
            foreach (var item in removedFiles)
            {
                // Only files with a non-empty CloudId are removed by ID. Folders and files without
                // an ID are removed by relative path, so a folder that has an ID still goes to
                // RemoveItemsByPaths.
                if (item.ItemType == IndexItemType.File && item.CloudId.IsNotEmpty())
                {
                    regularIndexItems.Add(item);
                }
                else
                {
                    itemsWithoutIds.Add(item);
                }
            }

            // Removals by ID run before removals by path, and both calls run even when their list
            // is empty.
            await lockerFileTree.RemoveLeaves(regularIndexItems.SelectToArray(f => f.CloudId));
            await lockerFileTree.RemoveItemsByPaths(itemsWithoutIds.SelectToArray(f => f.RelativePath));
        }

        public async Task SetInitialFileStatus()
        {
            if (_lockerFileTree == null)
            {
                throw new FileIndexOperationException("FileIndex has not been initialized yet!");
            }

            // The whole tree is handed to the status handler together with the two initial status
            // constants.
            await _cloudFileStatusHandler.UpdateAllFileStatus(_lockerFileTree, INITIAL_FILE_STATUS, INITIAL_LOCKER_STATUS);

            _treeSizeUpdateNeeded = true;
        }

        public async Task<FileStatusChange[]> HandleFileStatusChanges(RalveRiaFileInfo[] files, LockerStatus lockerStatus)
        {
            if (_lockerFileTree == null)
            {
                throw new FileIndexOperationException("FileIndex has not been initialized yet!");
            }

            // Cloud infos with an empty Id are dropped before the handler runs, so they are never
            // matched against the tree.
            var filesWithIds = files.Where(f => f.Id.IsNotEmpty()).ToArray();
            var result = await _cloudFileStatusHandler.UpdateMultipleFilesStatus(_lockerFileTree, filesWithIds, lockerStatus);
            _treeSizeUpdateNeeded = true;
            return result;
        }

        private static IndexFile[] ConvertTreeItemsToIndexFiles(LockerTreeItem[]? treeLeavesOnPath)
        {
            // A null array from the tree becomes an empty result rather than null.
            return treeLeavesOnPath?.SelectToArray(l => l.ConvertToIndexFile()) ?? Array.Empty<IndexFile>();
        }

        private static LockerCacheItem[] ConvertIndexFilesToCacheItem(IndexFile[] indexFiles)
        {
            return indexFiles.SelectToArray(l => l.ConvertToCacheItem()) ?? Array.Empty<LockerCacheItem>();
        }
    }
}
