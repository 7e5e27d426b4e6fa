/*
 * Narrows a set of files that lack icons down to those the cache cannot already supply. Both
 * public overloads keep the cached files that have a thumbnail flag and a non-empty icon, and keep
 * the new files that still need an icon. Each side is then split into items with and without an
 * id. Every new file whose id matches a cached one is dropped, and so is every new file without an
 * id whose path matches a cached one. The id-matched survivors come before the path-matched ones
 * in the result.
 */
using EvriLix.Core.Functional.Helpers;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Models.Cloud;
using EvriLix.FileIndex.Abstract.Internal;
using EvriLix.Core.Functional;
using EvriLix.Core.Extensions;
using System.Collections.Generic;
using System.Linq;
using System;

namespace EvriLix.FileIndex.Internal.Data
{
    internal class LockerIconUpdateReconciler : ILockerIconUpdateReconciler
    {
        /// <summary>
        /// Returns the new IndexFile items that still need an icon after removing those whose icon
        /// the cache already holds.
        /// </summary>
        public IndexFile[] ReconcileExistingIconsWithNewFileData(IndexFile[] cachedFiles, IndexFile[] newFiles)
        {
            var existingFiles = SeparateIndexFiles(cachedFiles, f => f.IsThumbnailSet && f.Icon?.Length > 0);
            // A new file needs an icon when its icon is null or empty or its thumbnail flag is not
            // set.
            var filesToUpdate = SeparateIndexFiles(newFiles, f => f.Icon.IsNullOrEmpty() || !f.IsThumbnailSet);

            return ExcludeCacheFilesFromUpdate(existingFiles, filesToUpdate);
        }

        public RalveRiaFileInfo[] ReconcileExistingIconsWithNewFileData(IndexFile[] cachedFiles, RalveRiaFileInfo[] newFiles)
        {
            var existingFiles = SeparateIndexFiles(cachedFiles, f => f.IsThumbnailSet && f.Icon?.Length > 0);
            // For RalveRiaFileInfo the only test is an empty or null IconBase64; it has no
            // thumbnail flag to check.
            var filesToUpdate = SeparateRalveRiaFileInfos(newFiles, f => string.IsNullOrEmpty(f.IconBase64));

            return ExcludeCacheFilesFromUpdate(existingFiles, filesToUpdate);
        }

        private static SeparatedIndexFiles SeparateIndexFiles(IndexFile[] files, Func<IndexFile, bool> filter)
        {
            var filesWithIdsList = new List<IndexFile>();
            var filesWithoutIdsList = new List<IndexFile>();

            foreach (var file in files)
            {
                if (!filter(file))
                {
                    continue;
                }

                // Items without an id can only be matched by path, so they are kept apart from
                // items matched by id.
                if (file.CloudId.IsEmpty())
                {
                    filesWithoutIdsList.Add(file);
                }
                else
                {
                    filesWithIdsList.Add(file);
                }
            }

            return new SeparatedIndexFiles
            {
                FilesWithIds = filesWithIdsList.ToArray(),
                FilesWithoutIds = filesWithoutIdsList.ToArray(),
            };
        }

        private static SeparatedRalveRiaFileInfos SeparateRalveRiaFileInfos(RalveRiaFileInfo[] files, Func<RalveRiaFileInfo, bool> filter)
        {
            var filesWithIdsList = new List<RalveRiaFileInfo>();
            var filesWithoutIdsList = new List<RalveRiaFileInfo>();

            foreach (var file in files)
            {
                if (!filter(file))
                {
                    continue;
                }

                if (file.Id.IsEmpty())
                {
                    filesWithoutIdsList.Add(file);
                }
                else
                {
                    filesWithIdsList.Add(file);
                }
            }

            return new SeparatedRalveRiaFileInfos
            {
                FilesWithIds = filesWithIdsList.ToArray(),
                FilesWithoutIds = filesWithoutIdsList.ToArray(),
            };
        }

        private static IndexFile[] ExcludeCacheFilesFromUpdate(SeparatedIndexFiles existingFiles, SeparatedIndexFiles newFiles)
        {
            // Items with ids are compared only with cached items with ids, and likewise for those
            // without. Example: cached {id 7} and {no id, a.png}, new {id 7}, {id 9}, {no id,
            // a.png}, {no id, b.png} gives [id 9, b.png].
            var filteredWithIds = ExcludeCacheFilesFromUpdate(existingFiles.FilesWithIds, newFiles.FilesWithIds, f => f.CloudId, f => f.CloudId);
            var filteredWithoutIds = ExcludeCacheFilesFromUpdate(existingFiles.FilesWithoutIds, newFiles.FilesWithoutIds, f => f.RelativePath, f => f.RelativePath);

            return ArrayHelper.ConcatArrays(filteredWithIds, filteredWithoutIds);
        }

        private static RalveRiaFileInfo[] ExcludeCacheFilesFromUpdate(SeparatedIndexFiles existingFiles, SeparatedRalveRiaFileInfos newFiles)
        {
            var filteredWithIds = ExcludeCacheFilesFromUpdate(existingFiles.FilesWithIds, newFiles.FilesWithIds, f => f.CloudId, f => f.Id);
            var filteredWithoutIds = ExcludeCacheFilesFromUpdate(existingFiles.FilesWithoutIds, newFiles.FilesWithoutIds, f => f.RelativePath, f => f.Path);

            return ArrayHelper.ConcatArrays(filteredWithIds, filteredWithoutIds);
        }

        private static TItem[] ExcludeCacheFilesFromUpdate<TItem, TField>(
            IndexFile[] existingFiles,
            TItem[] filesToUpdate,
            Func<IndexFile, TField> existingFileSelector,
            Func<TItem, TField> newFileSelector)
        {
            // Builds a set of the cached keys so each new item is checked with one lookup.
            var cachedPathsSet = existingFiles.Select(existingFileSelector).ToHashSet();

            var filteredList = new List<TItem>();
            foreach (var updateFile in filesToUpdate)
            {
                var updatePath = newFileSelector(updateFile);

                // Uses the set's default equality, so string paths must match exactly, including
                // case.
                if (!cachedPathsSet.Contains(updatePath))
                {
                    filteredList.Add(updateFile);
                }
            }

            return filteredList.ToArray();
        }

        /// <summary>
        /// Pair of arrays produced by SeparateIndexFiles: items with a non-empty CloudId and items
        /// without one.
        /// </summary>
        private struct SeparatedIndexFiles
        {
            public IndexFile[] FilesWithIds { get; set; }
            public IndexFile[] FilesWithoutIds { get; set; }
        }

        /// <summary>
        /// Same split for RalveRiaFileInfo, using Id instead of CloudId.
        /// </summary>
        private struct SeparatedRalveRiaFileInfos
        {
            public RalveRiaFileInfo[] FilesWithIds { get; set; }
            public RalveRiaFileInfo[] FilesWithoutIds { get; set; }
        }
    }
}
