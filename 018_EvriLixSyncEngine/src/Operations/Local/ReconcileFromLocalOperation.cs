/*
 * Builds a reconciliation snapshot for one local item identified by file id. It opens a handle by
 * id, reads the attributes and the USN parent, wraps them in a journal record with no change
 * flags, and passes that to the snapshot builder. Missing or invalid ids become Skip, and locked
 * ones become RetryLater. A CorruptIdentity result is handled here instead of being returned: for
 * a dehydrated placeholder the journal marks are cleared and then the file is deleted, and a
 * hydrated placeholder is reverted to a plain file. A Ready result replaces the display name with
 * the local path.
 */
using System.IO;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using EvriLix.Shared.Utility.Handles;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Core.Decision;
using EvriLix.SyncEngine.Core.Operations;
using SafeHandle = System.Runtime.InteropServices.SafeHandle;
using EvriLix.Shared.Contracts;
using ICloudFilterApiV4 = EvriLix.Shared.Contracts.ICloudFilterApiV4;
using IDebugDelayService = EvriLix.Shared.Contracts.SyncEngine.IDebugDelayService;
using IFileOperationWrapper = EvriLix.Shared.Contracts.Wrappers.IO.IFileOperationWrapper;
using IRalveRiaJournalNodeOperations = EvriLix.Shared.Contracts.IRalveRiaJournalNodeOperations;
using ISyncBarrier = EvriLix.Shared.Contracts.SyncEngine.ISyncBarrier;
using ISyncRootPathProvider = EvriLix.Shared.Contracts.ISyncRootPathProvider;

namespace EvriLix.SyncEngine.Operations.Local;

internal sealed class ReconcileFromLocalOperation : ReconcileBaseOperation<ReconcileFromLocalInput>
{
    /// <summary>
    /// Passes the shared services to the base and keeps the builder, path provider, cloud filter
    /// API and exception handler for use during the snapshot and the corrupt-identity cleanup.
    /// </summary>
    public ReconcileFromLocalOperation(
        IFileOperationWrapper fileOperationWrapper,
        IOperationRequestor requestor,
        IPlaceholderService placeholderService,
        IFileOperationService fileOperationService,
        IRalveRiaJournalNodeOperations nodeOperations,
        ISnapshotBuilder snapshotBuilder,
        ISyncRootPathProvider pathProvider,
        ICloudFilterApiV4 cfApi,
        IExceptionHandler<ReconcileFromLocalOperation> exceptionHandler,
        ISyncBarrier syncBarrier,
        IDebugDelayService debugDelayService,
        ILogger<ReconcileFromLocalOperation> logger
    )
        : base(fileOperationWrapper, requestor, placeholderService, fileOperationService, nodeOperations, syncBarrier, debugDelayService, logger)
    {
        _snapshotBuilder = snapshotBuilder;
        _pathProvider = pathProvider;
        _cfApi = cfApi;
        // Kept in this class's own field for unmarking nodes in the corrupt-dehydrated path.
        _nodeOperations = nodeOperations;
        _exceptionHandler = exceptionHandler;
    }

    protected override async ValueTask<SnapshotResult> GetSnapshot(CancellationToken ct)
    {
        // A null id cannot be opened, so the operation skips instead of failing.
        if (Input.FileId is not { } fileId)
        {
            return new SnapshotResult.Skip("FileId is null");
        }

        // Skip sync-root folder
        if (fileId == _pathProvider.GetSyncRootFileId())
        {
            return new SnapshotResult.Skip("Sync root folder is not a syncable item");
        }

        // The display name is set before the handle is opened and replaced at the end if a Ready
        // snapshot supplies a path, for example "`42` (Rename follow-up)".
        if (Input.Reason is { } reason)
        {
            UpdateDisplayName($"`{fileId}` ({reason})");
        }

        _logger.LogInformation("Retrieving snapshot for `{FileId}` reason=`{Reason}`", fileId, Input.Reason);

        // Assigned only inside the try, and every catch returns, so the using block below only
        // ever runs with an opened handle.
        SafeHandle handle;
        try
        {
            // Requests no access rights and allows all sharing, so it does not block other users
            // of the file; backup semantics let directories be opened by id as well.
            handle = _pathProvider.OpenHandle(
                fileId,
                DesiredAccess.None,
                FileShare.ReadWrite | FileShare.Delete,
                backupSemantics: true,
                isAsync: false,
                throwOnError: true,
                openReparsePoint: false
            );
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            // Stale FileId: the entry vanished between enumeration and open.
            // Nothing left to reconcile.
            _logger.LogInformation("File `{FileId}` gone, skipping reconciliation", fileId);
            return new SnapshotResult.Skip($"File {fileId} gone during handle open");
        }
        catch (IOException ex) when (ex.HResult == unchecked((int)0x80070057)) // ERROR_INVALID_PARAMETER
        {
            // The FileId no longer names a valid entry. Treat as deleted.
            _logger.LogInformation("File `{FileId}` deleted (invalid FileId), skipping reconciliation", fileId);
            return new SnapshotResult.Skip($"File {fileId} deleted (invalid parameter)");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // File locked or access denied; retry later.
            _logger.LogInformation(ex, "File `{FileId}` locked during handle open (hr=0x{HResult:X8}), will retry", fileId, ex.HResult);
            // Reached only for IO errors that the earlier catches did not claim;
            // FileNotFoundException and DirectoryNotFoundException derive from IOException, so
            // their catch has to come first.
            return new SnapshotResult.RetryLater($"File {fileId} locked during handle open");
        }

        // The handle stays open through the whole snapshot build and the corrupt-identity
        // handling, and it is closed on every return.
        using (handle)
        {
            // Propagate file attributes and USN data into the snapshot so the resolver can
            // determine Corrupt state through the normal pipeline instead of handling it inline.
            var fileAttributesEx = _fileOperationWrapper.GetAttributes(handle);
            // Only the parent file id from the USN record is used, both in the journal record and
            // for the mark lookup.
            var usnRecord = _fileOperationWrapper.GetUsn(handle);
            // Carries the current attributes, the USN parent, the capture time and the optional
            // parent hint, with no change flags or reason, so the builder is fed without a real
            // journal event.
            var journalChange = new JournalChange
            {
                FileId = fileId,
                Changes = FileJournalChangeType.None,
                RawReason = JournalChangeReason.None,
                Attributes = fileAttributesEx,
                ParentId = usnRecord.ParentFileId,
                Timestamp = DateTime.UtcNow,
                ParentIdentityHint = Input.ParentIdentityHint,
            };

            var snapshotResult = await _snapshotBuilder.BuildFromLocalAsync(journalChange, ct).ConfigureAwait(false);

            // Each branch below returns Skip or RetryLater, unless the revert of a hydrated
            // placeholder throws, which propagates out of this method.
            if (snapshotResult is SnapshotResult.CorruptIdentity corrupt)
            {
                // Reported as an error even when the cleanup below succeeds.
                _exceptionHandler.HandleAsError(corrupt.Exception, $"Corrupt placeholder identity for `{corrupt.FileId}`");

                if (corrupt.IsDehydrated)
                {
                    try
                    {
                        // Looks up the journal nodes still marked with this file id, using the USN
                        // parent; a null result means the parent could not be read.
                        var markedNodes = await _snapshotBuilder.ResolveMarkedNodesAsync(corrupt.FileId, usnRecord.ParentFileId).ConfigureAwait(false);
                        if (markedNodes is null)
                        {
                            // Parent folder unreadable (e.g. a directory rename/move in
                            // flight); retry instead of deleting a possibly-valid dehydrated
                            // file whose node still holds its mark.
                            _logger.LogInformation("Corrupt dehydrated `{FileId}`: parent unreadable, will retry before deleting", corrupt.FileId);
                            return new SnapshotResult.RetryLater($"Corrupt {corrupt.FileId}: parent unreadable, will retry");
                        }

                        // Unmarks the nodes one at a time; if any unmark throws, the earlier ones
                        // stay cleared and the catch below returns RetryLater without deleting
                        // anything.
                        foreach (var node in markedNodes)
                        {
                            await _nodeOperations.UnmarkNode(node).ConfigureAwait(false);
                        }

                        // An empty list is not an error, and deletion still goes ahead.
                        if (markedNodes.Count > 0)
                        {
                            _logger.LogInformation(
                                "Unmarked {Count} corrupt dehydrated node(s) for FileId `{FileId}`; deleting placeholder",
                                markedNodes.Count, corrupt.FileId
                            );
                        }
                        else
                        {
                            _logger.LogInformation("Corrupt dehydrated `{FileId}`: no mark to clear, deleting placeholder", corrupt.FileId);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Unmark failed (node missing, mark query failed): deleting now would
                        // leave a marked node with no local file, so the next run would
                        // remote-restore it. Retry instead.
                        _logger.LogInformation(ex, "Could not clear mark for corrupt `{FileId}`, will retry before deleting", corrupt.FileId);
                        return new SnapshotResult.RetryLater($"Corrupt {corrupt.FileId}: could not clear mark, will retry");
                    }
                    try
                    {
                        // Deletes by the path the builder reported, not through the open handle.
                        _fileOperationWrapper.Delete(corrupt.Path);
                    }
                    catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
                    {
                        // A file that vanished first is already the wanted end state, so this
                        // skips instead of retrying.
                        _logger.LogInformation("Corrupt dehydrated file `{FileId}` already gone, skipping", corrupt.FileId);
                        return new SnapshotResult.Skip($"Corrupt {corrupt.FileId} already gone");
                    }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                    {
                        // Follows the same ordering as the open: the not-found catch must come
                        // before this broader IOException catch.
                        _logger.LogInformation(ex, "Corrupt dehydrated file `{FileId}` locked during delete (hr=0x{HResult:X8}), will retry", corrupt.FileId, ex.HResult);
                        return new SnapshotResult.RetryLater($"Corrupt {corrupt.FileId} locked during delete");
                    }
                    return new SnapshotResult.Skip($"Corrupt identity for {corrupt.FileId}, unmarked and deleted dehydrated file");
                }
                // Hydrated placeholder with unreadable identity: convert back to a plain file.
                _logger.LogInformation("Reverting corrupt hydrated placeholder `{FileId}` to untracked", corrupt.FileId);
                // A second handle with read and WriteDac rights is opened by id while the original
                // no-access handle is still open. Because throwOnError is set, a failure here
                // propagates instead of becoming Skip or RetryLater.
                using (var revertHandle = _pathProvider.OpenHandle(
                    corrupt.FileId, DesiredAccess.GenericRead | DesiredAccess.WriteDac,
                    FileShare.ReadWrite | FileShare.Delete, backupSemantics: true,
                    isAsync: false, throwOnError: true, openReparsePoint: false))
                {
                    _cfApi.RevertPlaceholder(revertHandle);
                }
                return new SnapshotResult.Skip($"Corrupt identity for {corrupt.FileId}, reverted to untracked");
            }

            // Only Ready results change the display name; other results pass through unchanged.
            // For example, Local.Path "docs\a.txt" with reason "Rename follow-up" gives
            // "docs\a.txt (Rename follow-up)", and with no local path the name falls back to the
            // backticked id.
            if (snapshotResult is SnapshotResult.Ready ready)
            {
                var displayName = ready.Snapshot.Local?.Path ?? $"`{fileId}`";
                UpdateDisplayName(Input.Reason is { } r ? $"{displayName} ({r})" : displayName);
            }

            return snapshotResult;
        }
    }

    private readonly ISnapshotBuilder _snapshotBuilder;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly ICloudFilterApiV4 _cfApi;
    private readonly IRalveRiaJournalNodeOperations _nodeOperations;
    private readonly IExceptionHandler<ReconcileFromLocalOperation> _exceptionHandler;
}
