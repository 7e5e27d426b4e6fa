using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

// Decides whether a cloud delete may be applied to disk: only when the
// replica is already gone from the sync root and nothing the user kept
// sits underneath it. A parent that is gone too carries its own delete
// record for the subtree.
internal sealed class DeleteRootEvaluator : IDeleteRootEvaluator {
    /// <summary>
    /// HResult of the IOException raised when the file id no longer resolves to an item; matched
    /// below to read the replica as gone.
    /// </summary>
    private const int FileIdNoLongerResolvable = unchecked((int)0x80070057);
    private const string RecycleBinDirectoryName = "$Recycle.Bin";
    private readonly IDeleteSubtreeWalk _walk;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOps;
    private readonly ILogger<DeleteRootEvaluator> _logger;

    public DeleteRootEvaluator(
        IDeleteSubtreeWalk walk,
        ISyncRootPathProvider pathProvider,
        IFileOperationWrapper fileOps,
        ILogger<DeleteRootEvaluator> logger)
    {
        _walk = walk;
        _pathProvider = pathProvider;
        _fileOps = fileOps;
        _logger = logger;
    }

    /// <summary>
    /// Order matters: the replica probe runs first, so a readable replica never reaches the parent
    /// probe or the subtree walk. Only a gone replica with a still-present parent, or no parent id,
    /// is walked.
    /// </summary>
    public async ValueTask<DeleteRootVerdict> Evaluate(Node node, FileId fileId, FileId? parentFileId, CancellationToken ct) {
        ReplicaAbsence? absence = ProbeReplica(fileId);
        if (absence is not { } replicaAbsence) {
            return new DeleteRootVerdict {
                Decision = DeleteRootDecision.ReplicaAlive,
                Reason = "the replica is still readable on disk"
            };
        }

        // A parent that is gone too has its own delete record, which covers
        // this subtree.
        if (parentFileId is { } parent && ProbeReplica(parent) is not null) {
            return new DeleteRootVerdict {
                Decision = DeleteRootDecision.SuppressedByParent,
                Reason = "the parent is also gone — its own delete record covers this subtree"
            };
        }

        // Only the walk can find kept items underneath; Blocked and Safe carry the absence, Retry
        // carries none because the walk made no claim.
        var walk = await _walk.Walk(node, ct).ConfigureAwait(false);
        return walk.Decision switch {
            DeleteWalkDecision.Blocked => new DeleteRootVerdict {
                Decision = DeleteRootDecision.Blocked,
                Reason = walk.Reason,
                BlockingFileId = walk.BlockingFileId,
                Absence = replicaAbsence
            },
            DeleteWalkDecision.Retry => new DeleteRootVerdict {
                Decision = DeleteRootDecision.Retry,
                Reason = walk.Reason
            },
            _ => new DeleteRootVerdict {
                Decision = DeleteRootDecision.Safe,
                Reason = walk.Reason,
                NodesEnumerated = walk.NodesEnumerated,
                Absence = replicaAbsence
            }
        };
    }

    // The replica's fate on disk, read by file id: gone → absent; open but
    // not under the sync root → in the recycle bin or moved out; otherwise
    // still readable (null).
    private ReplicaAbsence? ProbeReplica(FileId fileId) {
        // Assigned only when OpenHandle succeeds; every catch below returns, so the using block
        // always sees an opened handle.
        SafeHandle handle;
        try {
            handle = _pathProvider.OpenHandle(
                fileId, DesiredAccess.None,
                FileShare.ReadWrite | FileShare.Delete,
                true, false, true, false);
        }
        // The local item is already gone — nothing to revise or check.
        catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException) {
            return ReplicaAbsence.Unknown;
        }
        // The id no longer resolves to an item: the replica is gone.
        catch (IOException ex) when (ex.HResult == FileIdNoLongerResolvable) {
            return ReplicaAbsence.Unknown;
        }
        // Anything else cannot establish a delete: treat the replica as
        // present, the safe side, and let the next pass try again.
        catch (Exception e) {
            // A probe failure must never read as absence, since absence is what lets a delete
            // through.
            _logger.LogInformation(e, "Could not probe `{FileId}` for a delete; treating the replica as present", fileId);
            return null;
        }

        // The path is read from the handle that was opened rather than a
        // fresh look-up by id.
        using (handle) {
            try {
                // Reading the path from this handle ties the answer to the item that was just
                // opened by id.
                string path = _fileOps.GetFilePathByHandle(handle).ToString();
                // Still under the sync root, so the replica is alive even if it was renamed or
                // moved within the root.
                if (FileSystemHelper.IsUnderRoot(path, _pathProvider.GetRootPath())) {
                    return null;
                }

                // Outside the root: the recycle bin case is told apart from any other move out,
                // both counting as absence.
                return IsInRecycleBin(path) ? ReplicaAbsence.InRecycleBin : ReplicaAbsence.MovedOut;
            }
            catch (Exception e) {
                _logger.LogInformation(e, "Could not place `{FileId}` for a delete; treating the replica as present", fileId);
                return null;
            }
        }
    }

    // The recycle bin sits at the root of a drive, so its folder is the
    // path's second component.
    private static bool IsInRecycleBin(string path) {
        // For "C:\$Recycle.Bin\x" the split gives ["C:", "$Recycle.Bin", "x"], so index 1 is the
        // bin folder. Both separators are split on so either form of path matches.
        string[] components = path.Split([Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar]);
        // More than two components is required, so the bin folder itself with nothing inside never
        // counts.
        return components.Length > 2
            && components[1].Equals(RecycleBinDirectoryName, StringComparison.OrdinalIgnoreCase);
    }
}
