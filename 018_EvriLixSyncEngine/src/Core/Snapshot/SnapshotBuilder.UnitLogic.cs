/*
 * Helpers that read local placeholder state for the snapshot builder: an exclusion test, a
 * parent-identity lookup through a metadata-only handle, a listing of the marked nodes under a
 * parent, and a deferred content hasher. ResolveParentIdentity feeds both ResolveMarkedNodesAsync
 * and BuildLocalFileRecord.
 */
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using EvriLix.Encryption;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Shared;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Core.Decision;
using EvriLix.SyncEngine.Core.Services;

namespace EvriLix.SyncEngine.Core.Snapshot;

internal sealed partial class SnapshotBuilder
{
    internal static bool IsExcluded(LocalFile? local, bool isReadOnly, bool isInRoot)
    {
        return local is not null && ReconciliationSnapshot.IsSelfExcluded(local, isReadOnly, isInRoot);
    }

    internal FileIdentityV4? ResolveParentIdentity(FileId parentFileId)
    {
        // A default FileId means no parent was supplied, so nothing is opened.
        if (parentFileId == default)
        {
            return null;
        }

        try
        {
            // No access rights are requested; the handle only serves to read placeholder info, and
            // backup semantics lets directories open. throwOnError turns failures into exceptions,
            // which the catch maps to null.
            using var handle = _pathProvider.OpenHandle(
                                    parentFileId,
                                    DesiredAccess.None,
                                    FileShare.ReadWrite | FileShare.Delete,
                                    backupSemantics: true,
                                    isAsync: false,
                                    throwOnError: true);
            var basic = _cfApi.TryGetBasicPlaceholderInfo(handle);

            return basic?.FileIdentity;
        }
        catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException or IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public async Task<IReadOnlyList<Node>?> ResolveMarkedNodesAsync(FileId fileId, FileId parentFileId)
    {
        var parentIdentity = ResolveParentIdentity(parentFileId);

        // null tells the caller the mark state is unknown. An empty list means something
        // different: the parent was read and holds no mark for fileId.
        if (parentIdentity is not { } id)
        {
            _logger.LogDebug("Corrupt `{FileId}`: parent `{ParentFileId}` unreadable, mark state unknown", fileId, parentFileId);
            return null;
        }

        var parentContents = await _ralveRia.ListNodes(id).ConfigureAwait(false);

        // Keeps nodes whose LocalNodeInfo points at this FileId; several matches are all returned.
        var matchedMarks = parentContents.Where(static n => n.LocalNodeInfo is not null)
                                         .Where(n => n.LocalNodeInfo!.Value.FileId == fileId)
                                         .ToList();

        if (matchedMarks.Count == 0)
        {
            _logger.LogDebug("Corrupt `{FileId}`: no marked node under parent `{ParentFileId}`", fileId, parentFileId);
        }

        return matchedMarks;
    }

    private Func<HashType, ContentHash> CreateLocalHashProvider(FileId fileId, CancellationToken ct)
    {
        // Each call opens a fresh read handle and streams the whole file through the hasher, so
        // nothing is read until a hash is requested.
        return hashType =>
        {
            using var handle = _pathProvider.OpenHandle(
                fileId,
                DesiredAccess.GenericRead,
                FileShare.Read,
                backupSemantics: true,
                isAsync: false,
                throwOnError: true
            );

            // ownsHandle false leaves closing to the outer handle; disposal runs in reverse order,
            // so the stream and hasher go first, then the handle.
            using var stream = new FileStream(new SafeFileHandle(handle.DangerousGetHandle(), ownsHandle: false), FileAccess.Read);
            using var hasher = new ContentHashingStream(hashType);
            stream.CopyTo(hasher);

            return new ContentHash { HashType = hashType, Value = hasher.GetHashAndReset() };
        };
    }
}
