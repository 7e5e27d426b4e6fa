/*
 * Decides whether a delete callback on a placeholder is approved or refused, answering exactly
 * once through the base class's RespondOk or RespondError. It opens the item by file id to read
 * its exclusion state, and excluded items are approved straight away. Otherwise the root folders
 * of the user's own and shared journals are refused, and the owning journal's permissions decide
 * the rest. Every approval is recorded in the delete register before the answer goes out.
 */
using System.ComponentModel;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using Windows.Win32.Foundation;

namespace EvriLix.SyncEngine;

/// <summary>
/// Operation that answers the delete callback.
/// </summary>
internal sealed class DeleteCallbackOperation : AckCallbackOperation<DeleteCallbackInput>
{
    private readonly IJournalPermissionCache _permissionCache;

    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IRalveRiaJournalInfo _journalInfo;
    private readonly IFileOperationWrapper _fileOps;
    /// <summary>
    /// Gets the exclusion state of every placeholder that could be opened, whether it is excluded
    /// or not.
    /// </summary>
    private readonly ExcludedDeleteLedger _excludedDeletes;
    /// <summary>
    /// Receives approvals only; refusals are never recorded here.
    /// </summary>
    private readonly IDeleteRegister _deleteRegister;

    /// <inheritdoc />
    public DeleteCallbackOperation(
        IJournalPermissionCache permissionCache, ISyncRootPathProvider pathProvider, IRalveRiaJournalInfo journalInfo,
        IFileOperationWrapper fileOps, ExcludedDeleteLedger excludedDeletes, IDeleteRegister deleteRegister,
        ILogger<DeleteCallbackOperation> logger)
        : base(logger)
    {
        _permissionCache = permissionCache;
        _pathProvider = pathProvider;
        _journalInfo = journalInfo;
        _fileOps = fileOps;
        _excludedDeletes = excludedDeletes;
        _deleteRegister = deleteRegister;
    }

    /// <inheritdoc />
    protected override CallbackData CallbackToAnswer => Input.CallbackData;

    /// <inheritdoc />
    protected override string CallbackName => "delete";

    /// <inheritdoc />
    protected override async ValueTask RunCallback(CancellationToken ct)
    {
        // Overwritten from the open result below before it is read; if the open call itself
        // throws, the method exits first.
        var inaccessible = true;
        var excluded = false;

        using (var driveHandle = _pathProvider.GetSyncRootDriveHandle())
        {
            // Opens the item by the callback's file id relative to the sync-root drive handle, so
            // no path is needed.
            var handle = _fileOps.TryOpenHandle(driveHandle, Input.CallbackData.FileId, out var winError);

            try
            {
                // Only access denied counts as inaccessible. Any other open failure throws, and
                // StartImpl then rejects the callback with that exception.
                inaccessible = handle is null && winError.IsWin32Error(WIN32_ERROR.ERROR_ACCESS_DENIED);

                if (handle is not null)
                {
                    excluded = _fileOps.GetAttributes(handle).IsExcluded();
                }
                else if (!inaccessible)
                {
                    throw new Win32Exception(winError);
                }
            }
            finally
            {
                // Disposed in finally, so the handle is released even when reading the attributes
                // throws.
                handle?.Dispose();
            }
        }

        if (inaccessible)
        {
            // The exclusion state cannot be read; the root folder and permission checks still decide.
            _logger.LogWarning("Could not access placeholder, deciding the delete by its journal permissions");
        }
        else
        {
            _excludedDeletes.Record(Input.CallbackData.FileId, excluded);

            // Excluded items are deleted locally only — no remote counterpart, no permission concern —
            // so they are approved before any permission check.
            if (excluded)
            {
                ApproveDelete("excluded item");
                return;
            }
        }

        // The item is the root folder of the user's own or shared journal => refuse the delete.
        if (Input.CallbackData.Identity.JournalId == Input.CallbackData.Identity.NodeId &&
            (Input.CallbackData.Identity.JournalId == _journalInfo.RootJournalId || Input.CallbackData.Identity.JournalId == _journalInfo.SharedRootJournalId))
        {
            // Only picks the label for the log line. For example, a journal id equal to
            // SharedRootJournalId logs "Shared with me".
            var myFiles = Input.CallbackData.Identity.JournalId == _journalInfo.RootJournalId;
            _logger.LogWarning("Preventing delete a root folder for journal {Journal}", myFiles ? "My Files" : "Shared with me");
            RespondError("root folder protection", new PermissionsException());
            return;
        }

        // A non-empty mounted root journal takes precedence. An item under a mounted root is
        // judged by that root's permissions, not by its own journal's.
        var journal = Input.CallbackData.Identity.MountedRootJournalId != Guid.Empty
                      ? Input.CallbackData.Identity.MountedRootJournalId
                      : Input.CallbackData.Identity.JournalId;

        // Reached only when both the mounted root and the item's journal ids are empty.
        if (journal == Guid.Empty)
        {
            // skip the write permission check
            ApproveDelete("untracked item");
            return;
        }

        var permissions = await _permissionCache.GetPermissionsAsync(journal).ConfigureAwait(false);

        // View-only or disabled journals may not delete.
        if (permissions is Permissions.Viewer or Permissions.Disabled)
        {
            _logger.LogWarning("Insufficient permissions - {Permissions}", permissions);
            RespondError("insufficient permissions", new PermissionsException());
            return;
        }

        // An inaccessible item that passes the permission check is still approved; only the logged
        // reason differs.
        ApproveDelete(inaccessible ? "inaccessible placeholder" : "approved");
    }

    /// <summary>
    /// Records the approval before answering. The record is kept even when RespondOk drops a second
    /// answer or the send fails.
    /// </summary>
    private void ApproveDelete(string reason)
    {
        // Only approved deletes are recorded; refused callbacks never count.
        _deleteRegister.RecordApproval(Input.CallbackData.FileId, DeleteOrigin.CallbackWitnessed);
        RespondOk(reason);
    }
}
