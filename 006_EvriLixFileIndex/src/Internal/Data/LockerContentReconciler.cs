/*
 * Works out which index entries to add, update and remove by comparing incoming data with a
 * locker's file cache. ReconcileIndexFilesWithCache checks a full listing of IndexFile objects for
 * one path against the cached items there. ReconcileAggregatedFileChangesWithCache replays batched
 * Added, Deleted, Changed, Renamed and Moved paths through a fresh
 * SingleLockerFileChangeReconciler. That nested class reads the disk through IFileSystem and the
 * index IO helper, fills three private lists and returns them as arrays in a LockerFileChanges. A
 * failure on one path is logged and skipped, so the rest are still processed.
 */
using EvriLix.Data.FileIndex;
using EvriLix.FileIndex.Abstract;
using EvriLix.FileIndex.Abstract.Internal;
using EvriLix.SystemBase.Abstract;
using EvriLix.SystemBase;
using System.Collections.Generic;
using System.Linq;
using System;
using EvriLix.Data.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Logging.Enums;

namespace EvriLix.FileIndex.Internal.Data
{
    internal class LockerContentReconciler : ILockerContentReconciler
    {
        private readonly IFileSystem _fileSystem;
        private readonly IIndexIOHelper _ioHelper;
        private readonly IMelranexLogger _logger;

        public LockerContentReconciler(IFileSystem fileSystem, IIndexIOHelper ioHelper, IMelranexLogger logger)
        {
            _fileSystem = fileSystem;
            _ioHelper = ioHelper;
            _logger = logger;
        }

        /// <summary>
        /// Treats files as the complete current listing for relativePath: anything cached there but
        /// missing from it counts as removed.
        /// </summary>
        public LockerFileChanges ReconcileIndexFilesWithCache(ILockerFileCacheManager cacheManager, IndexFile[] files, string relativePath)
        {
            var cachedFiles = cacheManager.ListItemsOnPathRecursively(relativePath, RecursionDepth.None);

            // Paths are lowercased here and again in the removal loop, so removal detection
            // ignores case; for example a received "Docs/A.txt" keeps a cached "docs/a.txt".
            var receivedPaths = new HashSet<string>(files.Select(f => f.RelativePath.ToLowerInvariant()));

            var addedFiles = new List<IndexFile>();
            var updatedFiles = new List<IndexFile>();
            var removedFiles = new List<IndexFile>();

            try
            {
                foreach (var file in files)
                {
                    // A path already in the cache goes to updatedFiles only when it is a file; an
                    // existing directory ends up in none of the three lists.
                    var existingItem = cacheManager.FindItemByPath(file.RelativePath);
                    if (existingItem is null)
                    {
                        addedFiles.Add(file);
                    }
                    else if (file.ItemType == IndexItemType.File)
                    {
                        // With only path and timestamps available for now we can't differentiate between existing and changed directories.
                        // They can be intermittently added just to be changed later.
                        updatedFiles.Add(file);
                    }
                }

                // Example: received [a.txt, b.txt] and cached [a.txt, old.txt] gives removed
                // [old.txt]; whether a.txt is added or updated depends on the cache lookup above.
                foreach (var file in cachedFiles)
                {
                    if (!receivedPaths.Contains(file.RelativePath.ToLowerInvariant()))
                    {
                        removedFiles.Add(file);
                    }
                }

                // ToArray copies each list before the finally block clears it, so the returned
                // arrays keep their contents.
                return new LockerFileChanges
                {
                    AddedFiles = addedFiles.ToArray(),
                    UpdatedFiles = updatedFiles.ToArray(),
                    RemovedFiles = removedFiles.ToArray()
                };
            }
            finally
            {
                receivedPaths.Clear();
                addedFiles.Clear();
                updatedFiles.Clear();
                removedFiles.Clear();
            }
        }

        public LockerFileChanges ReconcileAggregatedFileChangesWithCache(ILockerFileCacheManager cacheManager, string mountedPath, AggregatedFileChanges aggregatedFileChanges, FileStatus defaultStatus)
        {
            // A new instance per call means the three lists always start empty and nothing carries
            // over between batches.
            var singleReconciler = new SingleLockerFileChangeReconciler(mountedPath, cacheManager, _fileSystem, _ioHelper, _logger, defaultStatus);
            singleReconciler.ProcessAggregatedChanges(aggregatedFileChanges, defaultStatus);
            return singleReconciler.RetrieveChanges();
        }


        /// <summary>
        /// Holds the state of one reconciliation: call ProcessAggregatedChanges, then
        /// RetrieveChanges to read the collected lists.
        /// </summary>
        private sealed class SingleLockerFileChangeReconciler
        {
            private readonly ILockerFileCacheManager _cacheManager;
            private readonly IFileSystem _fileSystem;
            private readonly IIndexIOHelper _ioHelper;
            private readonly IMelranexLogger _logger;
            private readonly string _mountedPath;
            private readonly FileStatus _defaultStatus;

            private readonly List<IndexFile> _addedFilesList = new List<IndexFile>();
            private readonly List<IndexFile> _updatedFilesList = new List<IndexFile>();
            private readonly List<IndexFile> _removedFilesList = new List<IndexFile>();

            public SingleLockerFileChangeReconciler(string mountedPath, ILockerFileCacheManager cacheManager, IFileSystem fileSystem, IIndexIOHelper ioHelper, IMelranexLogger logger, FileStatus defaultStatus)
            {
                _defaultStatus = defaultStatus;
                _cacheManager = cacheManager;
                _mountedPath = mountedPath;
                _ioHelper = ioHelper;
                _logger = logger;
                _fileSystem = fileSystem;
            }

            /// <summary>
            /// Runs in the order added, deleted, changed, renamed, moved, and that order is also
            /// the order entries appear in within each returned array.
            /// </summary>
            public void ProcessAggregatedChanges(AggregatedFileChanges aggregatedFileChanges, FileStatus defaultStatus)
            {
                ProcessAddedFiles(aggregatedFileChanges.Added, defaultStatus);
                ProcessRemovedFiles(aggregatedFileChanges.Deleted);

                ProcessChangedFiles(aggregatedFileChanges.Changed, defaultStatus);
                ProcessRenamedFiles(aggregatedFileChanges.Renamed, defaultStatus);
                ProcessMovedFiles(aggregatedFileChanges.Moved, defaultStatus);
            }

            public LockerFileChanges RetrieveChanges()
            {
                return new LockerFileChanges
                {
                    AddedFiles = _addedFilesList.ToArray(),
                    UpdatedFiles = _updatedFilesList.ToArray(),
                    RemovedFiles = _removedFilesList.ToArray()
                };
            }

            private void ProcessAddedFiles(string[] paths, FileStatus defaultStatus)
            {
                foreach (var path in paths)
                {
                    // The existence check uses the path joined to the mounted path, while
                    // ProcessAddedFile works on the relative path.
                    var fullPath = IO.PathCombine(_mountedPath, path);

                    // At that point the path may no longer exist when a deleted file caused aggregation.
                    if (!_fileSystem.PathExists(fullPath))
                    {
                        continue;
                    }

                    ProcessAddedFile(path, defaultStatus);
                }
            }

            private void ProcessAddedFile(string path, FileStatus defaultStatus)
            {
                try
                {
                    // If this or the index file creation throws, the path is logged and left out
                    // of the added list.
                    var relativePath = IO.GetRelativePath(_mountedPath, path);
                    var indexFile = _ioHelper.CreateIndexFileForPath(_mountedPath, relativePath, defaultStatus);

                    _addedFilesList.Add(indexFile);
                }
                catch (Exception e)
                {
                    _logger.Error("Error while processing add file", e);
                }
            }

            private void ProcessRemovedFiles(string[] paths)
            {
                foreach (var path in paths)
                {
                    ProcessRemovedFile(path);
                }
            }

            /// <summary>
            /// A deleted path is recorded only if the cache knows it; unknown paths are ignored,
            /// and the disk is not checked.
            /// </summary>
            private void ProcessRemovedFile(string path)
            {
                try
                {
                    var relativePath = IO.GetRelativePath(_mountedPath, path);

                    var file = _cacheManager.FindItemByPath(relativePath);
                    if (file != null)
                    {
                        _removedFilesList.Add(file);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("Error while processing removed file", e);
                }
            }

            private void ProcessChangedFiles(string[] paths, FileStatus defaultStatus)
            {
                foreach (var path in paths)
                {
                    ProcessChangedFile(path, defaultStatus);
                }
            }

            private void ProcessChangedFile(string path, FileStatus defaultStatus)
            {
                try
                {
                    var relativePath = IO.GetRelativePath(_mountedPath, path);
                    var file = _cacheManager.FindItemByPath(relativePath);

                    // The new index file is built from disk before the cache result is used, so if
                    // creation fails the path is neither added nor updated.
                    var indexFile = _ioHelper.CreateIndexFileForPath(_mountedPath, relativePath, defaultStatus);

                    if (file != null)
                    {
                        // CloudId and Icon come from the cached entry, because a file freshly read
                        // from disk does not carry them.
                        indexFile.CloudId = file.CloudId;
                        indexFile.Icon = file.Icon;

                        _updatedFilesList.Add(indexFile);
                    }
                    else
                    {
                        // A change to a path the cache does not know is reported as an addition.
                        _addedFilesList.Add(indexFile);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("Error while processing changed file", e);
                }
            }

            private void ProcessRenamedFiles(FilePathChanges[] paths, FileStatus defaultStatus)
            {
                foreach (var path in paths)
                {
                    ProcessFilePathChange(path, defaultStatus);
                }
            }

            private void ProcessMovedFiles(FilePathChanges[] paths, FileStatus defaultStatus)
            {
                foreach (var path in paths)
                {
                    ProcessFilePathChange(path, defaultStatus);
                }
            }

            /// <summary>
            /// Renames and moves both become an addition at To plus a removal at From.
            /// </summary>
            private void ProcessFilePathChange(FilePathChanges pathChange, FileStatus defaultStatus)
            {
                try
                {
                    // To is passed straight through as the relative path, without
                    // IO.GetRelativePath; From is built by CreateFakeIndexFileForPath from the
                    // path alone, without the mounted path.
                    var newFile = _ioHelper.CreateIndexFileForPath(_mountedPath, pathChange.To, defaultStatus);
                    var oldFile = _ioHelper.CreateFakeIndexFileForPath(pathChange.From);

                    // Both index files are created before either list changes, so a failure in
                    // either leaves neither half of the pair recorded.
                    _addedFilesList.Add(newFile);
                    _removedFilesList.Add(oldFile);
                }
                catch (Exception e)
                {
                    _logger.Error("Error while processing file path change", e);
                }
            }
        }
    }
}
