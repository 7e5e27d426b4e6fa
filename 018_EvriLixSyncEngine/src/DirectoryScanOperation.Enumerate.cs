using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Operations;
using EvriLix.SyncEngine.Operations.Local;

namespace EvriLix.SyncEngine;

internal sealed partial class DirectoryScanOperation
{
    /// <summary>
    /// Walks the scanned directory's own entries. An entry that a listed node is marked to takes
    /// that node out of _allNodes: in-sync files are skipped, directories are scanned in turn, and
    /// others are reconciled from local. An entry that no node is marked to goes into
    /// _untrackedItems, which Scan matches to the remaining nodes by name.
    /// </summary>
    private void EnumerateImpl(SafeHandle handle, CancellationToken ct)
    {
        // The directory handle is opened for attribute reads only; the listing opens the directory
        // again by its file id from the drive handle.
        using var driveHandle = _syncRootPathProvider.GetSyncRootDriveHandle();
        foreach (var entry in new SlimFileSystemEnumerable(driveHandle, Input.FileId!.Value))
        {
            ct.ThrowIfCancellationRequested();
            _debugDelayService.Delay(DebugDelayPoint.BeforeDirectoryScanItem, ct);
            _processedCount++;
            var fileId = (FileId)entry.FileId;
            var name = entry.Name.ToString();
            var isDirectory = entry.Attributes.HasFlag(FileAttributesEx.Directory);
            try
            {
                if (!_nodesByFileId.TryGetValue(fileId, out var node))
                {
                    _untrackedItems[name] = fileId;
                    continue;
                }

                _allNodes.Remove(node.NodeId);
                SyncViewOnlyAcl(node, name, isDirectory);
                if (isDirectory)
                {
                    _requestor.RequestSpecificOperation(new DirectoryScanInput { FileId = fileId, DirectoryNode = node }, OperationId);
                    continue;
                }

                using (var itemHandle = _fileOperationWrapper.OpenHandle(driveHandle, fileId, DesiredAccess.FileReadAttributes, FileShare.Read | FileShare.Write | FileShare.Delete, false))
                {
                    if (_cloudFilterApi.TryGetBasicPlaceholderInfo(itemHandle).InSyncState == FileInSyncState.InSync)
                    {
                        _skipCount++;
                        continue;
                    }
                }

                if (!TrySuppressForInFlightOp(fileId))
                {
                    _requestor.RequestSpecificOperation(new ReconcileFromLocalInput { FileId = fileId, Reason = "DirScan not in sync", ParentOperationId = OperationId });
                }
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _logger.LogDebug(e, "Skipping `{Name}` in the scan after a failure", _pathHashConverter.GetHashedPath(name));
                _failedCount++;
            }
        }
    }

    /// <summary>
    /// Gives a marked item the deny ACL when its governing journal is view-only, and lifts it when
    /// the journal is known not to be; items of journals not in _viewOnlyJournals are left as they are.
    /// </summary>
    private void SyncViewOnlyAcl(Node node, string name, bool isDirectory)
    {
        if (_scannedDirectoryPath is not { } directoryPath ||
            !_viewOnlyJournals.TryGetValue(node.MountedRoot?.JournalId ?? node.Reference.JournalId, out var viewOnly))
        {
            return;
        }

        var path = directoryPath.Combine(name);
        if ((_viewOnlyAcl.ReadDeniedRights(path, isDirectory) is not null) != viewOnly)
        {
            _viewOnlyAcl.ApplyDeny(path, isDirectory, viewOnly);
        }
    }
}
