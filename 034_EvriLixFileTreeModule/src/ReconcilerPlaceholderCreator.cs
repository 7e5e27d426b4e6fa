/*
 * Creates cloud placeholders for tree nodes that have neither a file nor a directory on disk. It
 * skips nodes at or under the old path of a rename, and nodes whose id is in the given set. The
 * remaining nodes are grouped by parent and handed to the cloud filter API one directory at a
 * time, shallowest parent first. Failures are only logged and are not retried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class ReconcilerPlaceholderCreator : IReconcilerPlaceholderCreator
{
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ILogger<ReconcilerPlaceholderCreator>    _logger;

    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileTreeManager      _fileTreeManager;
    private readonly ICloudFilterApi       _cloudFilterApi;

    public ReconcilerPlaceholderCreator(ILogger<ReconcilerPlaceholderCreator> logger, IFileOperationWrapper fileOperationWrapper, ISyncRootPathProvider pathProvider,
                                        IFileTreeManager fileTreeManager, ICloudFilterApi cloudFilterApi)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _fileTreeManager      = fileTreeManager;
        _cloudFilterApi       = cloudFilterApi;
        _pathProvider         = pathProvider;
        _logger               = logger;
    }

    public void CreateMissingPlaceholders(FileOperationRequest[] requests, HashSet<Guid> fileIds)
    {
        // If a nested subtree is renamed, local reconciliation reports only the
        // parent dir rename. The descendants remain in the snapshot under files
        // the OS has already moved to the new path. Without this filter the
        // placeholder pass would re-create them at their stale snapshot
        // positions and orphan the on-disk file.
        var renamesOldNames = requests
            .Where(r => r.OperationType is FileOperation.Rename or FileOperation.ChangeFileTreePath)
            .Select(r => r.OldFilePath)
            .ToHashSet();

        // A node is kept only if nothing exists at its disk path, its path is neither an old
        // rename path nor below one, and its id is not in fileIds.
        var nodesWithoutPlaceholders = _fileTreeManager.FileTreeNodes
            .Values
            .Where(node =>
            {
                var diskPath = _pathProvider.FromTreePath(node.Path);
                return !_fileOperationWrapper.FileExists(diskPath) &&
                       !_fileOperationWrapper.DirectoryExists(diskPath) &&
                       !renamesOldNames.Contains(diskPath.ToString()) &&
                       !renamesOldNames.Any(x => diskPath.ToString().IsSubdirectoryOf(x)) &&
                       !fileIds.Contains(node.Id);
            })
            .ToArray();
        LogNodes(nodesWithoutPlaceholders);

        // A null parent key stands for the root, with depth 0. Groups are ordered by parent depth,
        // so a missing directory under the root is created before the group holding its own
        // missing children. Groups whose parent id (or the root id, for a null key) is in fileIds
        // are dropped.
        var nodesToCreatePlaceholdersFor = nodesWithoutPlaceholders
            .GroupBy(x => x.Parent?.Id)
            .OrderBy(x => GetDepth(x.Key))
            .Where(g => !fileIds.Contains(g.Key ?? FileTreeBuilder.GetRoot().Id));

        foreach (var group in nodesToCreatePlaceholdersFor)
        {
            // A group without a parent resolves to the root node, so its placeholders are created
            // directly in the sync root directory.
            var dirInCloud = _fileTreeManager.FileTreeNodes[group.Key ?? FileTreeBuilder.GetRoot().Id];
            var dirWithinSyncRoot = _pathProvider.FromTreePath(dirInCloud.Path);
            var nodes = group.ToArray();
            ProcessDirectory(nodes, dirWithinSyncRoot);
        }
    }

    private void ProcessDirectory(FileTreeNode[] files, LocalPath dirWithinRoot)
    {
        // The API returns the nodes it could not create. They are only counted in a debug message.
        var failed = _cloudFilterApi.CreatePlaceholders(files, dirWithinRoot);

        if (failed.Length == 0)
        {
            return;
        }

        _logger.LogDebug("{n} nodes failed to created placeholders in {dir}", failed.Length, dirWithinRoot);
    }

    private void LogNodes(FileTreeNode[] nodesWithoutPlaceholders)
    {
        var names = string.Join("\n", nodesWithoutPlaceholders.Select(n => n.Path));
        _logger.LogDebug("Creating placeholders for following nodes:\n" + names);
    }

    /// <summary>
    /// A null id means the group's parent is the root, so it sorts first with depth 0.
    /// </summary>
    private int GetDepth(Guid? id)
    {
        if (id is null)
        {
            return 0;
        }

        return _fileTreeManager.FileTreeNodes[id.Value].GetDepth();
    }
}
