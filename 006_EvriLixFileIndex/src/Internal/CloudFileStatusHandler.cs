/*
 * Applies cloud file statuses to a locker file tree and reports which items changed. For one or
 * many RalveRiaFileInfo entries, it finds the matching leaves and copies each file's status onto
 * its leaf. It then recomputes the aggregated status of every folder on the affected paths,
 * iterating each path's nodes from last to first. The touched leaves and folders are collected in
 * order and turned into a FileStatusChange array with repeats filtered out. The bulk methods
 * either set all leaves to one status or only re-aggregate every folder, using the tree's own
 * traversal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Extensions;
using EvriLix.Data.Enums;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Models.Cloud;
using EvriLix.FileIndex.Abstract;
using EvriLix.FileIndex.Abstract.Internal;
using EvriLix.FileIndex.Internal.Extensions;
using EvriLix.FileIndex.Internal.Helpers;
using EvriLix.FileIndex.Models;

namespace EvriLix.FileIndex.Internal
{
    internal class CloudFileStatusHandler : ICloudFileStatusHandler
    {
        public FileStatusChange[] UpdateSingleFileStatus(ILockerFileTree fileTree,
                                                         RalveRiaFileInfo file,
                                                         LockerStatus lockerStatus)
        {
            // The leaf is looked up by relative path first, with the cloud Id as a fallback. An
            // unknown file yields an empty result and leaves the tree unchanged.
            var treeLeaf = GetLockerTreeLeaf(fileTree, file, file.Path);
            if (treeLeaf == null) return Array.Empty<FileStatusChange>();

            var changedItems = new List<LockerTreeItem>();
            treeLeaf.Status = file.FileStatus;
            // The leaf goes into changedItems before its folders, so CalculateNodeChanges reports
            // it first.
            changedItems.Add(treeLeaf);
            UpdateTreePathStatuses(fileTree, file.Path, lockerStatus, changedItems);
            return CalculateNodeChanges(changedItems);
        }

        public async Task<FileStatusChange[]> UpdateMultipleFilesStatus(ILockerFileTree fileTree,
                                                                        RalveRiaFileInfo[] files,
                                                                        LockerStatus lockerStatus)
        {
            // The bulk update runs on a thread-pool thread through Task.Run, so the tree is
            // changed off the caller's thread.
            return await Task.Run(() => InternalUpdateMultipleFilesStatus(fileTree, files, lockerStatus));
        }

        public async Task UpdateAllFileStatus(ILockerFileTree fileTree, FileStatus newStatus, LockerStatus lockerStatus)
        {
            // The leaf pass is awaited before the node pass starts, so folder aggregation reads
            // the new leaf statuses.
            await fileTree.ExecuteActionOnLeaves(l => { l.Status = newStatus; });
            await fileTree.ExecuteActionOnNodes(n => { n.Status = LockerTreeNodeExtensions.GetAggregatedNodeStatus(n, lockerStatus); });
        }

        public async Task RecalculateFolderStatuses(ILockerFileTree fileTree, LockerStatus lockerStatus)
        {
            await fileTree.ExecuteActionOnNodes(n => { n.Status = LockerTreeNodeExtensions.GetAggregatedNodeStatus(n, lockerStatus); });
        }

        private LockerTreeLeaf GetLockerTreeLeaf(ILockerFileTree fileTree, RalveRiaFileInfo file, string relativePath)
        {
            var treeLeaf = fileTree.FindLeafByPath(relativePath);
            // An empty Id skips the Id lookup, so such a file can only be matched by path.
            return treeLeaf ?? (file.Id.IsEmpty() ? null : fileTree.FindLeaf(file.Id));
        }

        private static FileStatusChange[] InternalUpdateMultipleFilesStatus(ILockerFileTree fileTree,
                                                                            RalveRiaFileInfo[] files,
                                                                            LockerStatus lockerStatus)
        {
            // Files sharing an Id are grouped so the dictionary keys stay unique; the last one wins.
            var filesById = files.GroupBy(f => f.Id).ToDictionary(g => g.Key, g => g.Last());
            // FindLeaves receives all distinct Ids in one call. Any returned leaf whose CloudId
            // has no entry in filesById is skipped below.
            var treeLeaves = fileTree.FindLeaves(filesById.Keys.ToArray());
            var changedItems = new List<LockerTreeItem>();
            foreach (var treeLeaf in treeLeaves)
            {
                if (!filesById.TryGetValue(treeLeaf.CloudId, out var cloudFile)) continue;
                treeLeaf.Status = cloudFile.FileStatus;
                changedItems.Add(treeLeaf);
            }

            // Folder statuses are updated along paths that TreePathHelper collates from the whole
            // input batch. This includes files whose leaf was not found, not only the leaves
            // updated above.
            UpdateTreePathStatuses(fileTree, files, lockerStatus, changedItems);
            return CalculateNodeChanges(changedItems);
        }

        private static void UpdateTreePathStatuses(ILockerFileTree fileTree,
                                                   string relativePath,
                                                   LockerStatus lockerStatus,
                                                   List<LockerTreeItem> changedItems)
        {
            var itemNodes = fileTree.GetItemPathNodes(relativePath);
            for (var i = itemNodes.Length - 1; i >= 0; i--)
            {
                // Path entries that are not LockerTreeNode instances are skipped; only folders get
                // re-aggregated.
                if (!(itemNodes[i] is LockerTreeNode treeNode)) continue;
                // GetAggregatedNodeStatus derives the folder status from the node and the locker
                // status. Every recomputed folder is recorded as changed, even if its status
                // stayed the same.
                treeNode.Status = LockerTreeNodeExtensions.GetAggregatedNodeStatus(treeNode, lockerStatus);
                changedItems.Add(itemNodes[i]);
            }
        }

        private static void UpdateTreePathStatuses(ILockerFileTree fileTree,
                                                   string[] relativePaths,
                                                   LockerStatus lockerStatus,
                                                   List<LockerTreeItem> changedItems)
        {
            foreach (var relativePath in relativePaths)
                UpdateTreePathStatuses(fileTree, relativePath, lockerStatus, changedItems);
        }

        private static void UpdateTreePathStatuses(ILockerFileTree fileTree,
                                                   RalveRiaFileInfo[] files,
                                                   LockerStatus lockerStatus,
                                                   List<LockerTreeItem> changedItems)
        {
            var collatedTreePaths = TreePathHelper.CollateTreePathUpdates(files);
            UpdateTreePathStatuses(fileTree, collatedTreePaths, lockerStatus, changedItems);
        }

        private static FileStatusChange[] CalculateNodeChanges(List<LockerTreeItem> changedItems)
        {
            var statusChanges = new List<FileStatusChange>();
            var hashGuid = new HashSet<Guid>();
            // A leaf with a non-empty CloudId not yet seen is reported through the leaf extractor
            // and remembered by that Id. Every other item, including folders, goes through the
            // path check, which ignores case. As a result, a folder that lies on the paths of
            // several files is reported only once.
            var hashString = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var changedItem in changedItems)
            {
                if (changedItem is LockerTreeLeaf treeLeaf && !treeLeaf.CloudId.IsEmpty() && !hashGuid.Contains(treeLeaf.CloudId))
                {
                    statusChanges.Add(LockerTreeLeafExtensions.ExtractFileStatusChange(treeLeaf));
                    hashGuid.Add(treeLeaf.CloudId);
                }
                else if (!hashString.Contains(changedItem.RelativePath))
                {
                    statusChanges.Add(LockerTreeItemExtensions.ExtractFileStatusChange(changedItem));
                    hashString.Add(changedItem.RelativePath);
                }
            }

            return statusChanges.ToArray();
        }
    }
}
