/*
 * Creates cloud placeholders for file tree nodes that have no matching item on disk.
 * CreateMissingPlaceholders filters the tree's nodes against the disk, the source paths of pending
 * moves and a caller-supplied set of ids. It logs the nodes that remain, groups them by parent
 * directory and passes each group to the cloud filter API in order of parent depth.
 */
using Microsoft.Extensions.Logging;

using EvriLix.FileTreeModule.Contracts;
using EvriLix.Shared.Contracts.CloudFilter;
using System.Linq;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared;
using EvriLix.Shared.Core.Extensions;




namespace EvriLix.FileTreeModule.Services;

internal class ReconcilerPlaceholderCreator : IReconcilerPlaceholderCreator
{
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ILogger<ReconcilerPlaceholderCreator> _logger;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileTreeManager _fileTreeManager;

    private readonly ICloudFilterApi _cloudFilterApi;

    public ReconcilerPlaceholderCreator(
        ILogger<ReconcilerPlaceholderCreator> logger,
        IFileOperationWrapper fileOperationWrapper,
        ISyncRootPathProvider pathProvider,
        IFileTreeManager fileTreeManager,
        ICloudFilterApi cloudFilterApi
    )
    {
        _fileOperationWrapper = fileOperationWrapper;
        _fileTreeManager = fileTreeManager;
        _cloudFilterApi = cloudFilterApi;
        _pathProvider = pathProvider;
        _logger = logger;
    }

    public void CreateMissingPlaceholders(FileOperationRequest[] requests, HashSet<Guid> fileIds)
    {
        // These are the source paths of Move requests. A node at or beneath one of them, such as
        // any node under a moved folder, gets no placeholder.
        var renamesOldNames = requests
            .Where(r => r.OperationType == FileOperation.Move)
            .Select(r => r.OldFilePath)
            .ToHashSet();

        var nodesWithoutPlaceholders = _fileTreeManager
            .FileTreeNodes.Values.Where(node =>
            {
                var diskPath = _pathProvider.FromTreePath(node.Path);
                return !_fileOperationWrapper.FileExists(diskPath)
                       && !_fileOperationWrapper.DirectoryExists(diskPath)
                       && !renamesOldNames.Contains(diskPath)
                       && !renamesOldNames.Any(x => diskPath.IsSubdirectoryOf(x))
                       && !fileIds.Contains(node.Id);
            })
            .ToArray();

        LogNodes(nodesWithoutPlaceholders);

        // Nodes with a null parent form a null-keyed group that later resolves to the root node,
        // while the group keyed by the root's Id is dropped.
        var groupedByParent = nodesWithoutPlaceholders
            .GroupBy(x => x.Parent?.Id)
            .Where(x => x.Key != FileTreeBuilder.GetRoot().Id)
            .OrderBy(x => GetDepth(x.Key));
        // Groups run from the shallowest parent down, so a missing folder's placeholder exists
        // before the group of nodes inside it is created; GetDepth counts a null key as 0.
        foreach (var grouping in groupedByParent)
        {
            var parent = _fileTreeManager.FileTreeNodes[grouping.Key ?? FileTreeBuilder.GetRoot().Id];
            var dirWithinRoot = _pathProvider.FromTreePath(parent.Path);
            var files = grouping.ToArray();
            ProcessDirectory(files, dirWithinRoot);
        }
    }

    private void ProcessDirectory(FileTreeNode[] files, string dirWithinRoot)
    {
        // CreatePlaceholders returns the nodes it could not create. They are only counted in a
        // debug log and are not retried.
        var failedPlaceholders = _cloudFilterApi.CreatePlaceholders(files, dirWithinRoot);

        if (failedPlaceholders.Length == 0)
        {
            return;
        }

        _logger.LogDebug(
            "{n} nodes failed to created placeholders in {dir}",
            failedPlaceholders.Length,
            dirWithinRoot
        );
    }

    private void LogNodes(FileTreeNode[] nodesWithoutPlaceholders)
    {
        var paths = string.Join(
            "\n",
            nodesWithoutPlaceholders.Select(n => n.Path)
        );
        _logger.LogDebug($"Creating placeholders for following nodes:\n{paths}");
    }

    private int GetDepth(Guid? id)
    {
        return id.HasValue ? _fileTreeManager.FileTreeNodes[id.Value].GetDepth() : 0;
    }
}
