/*
 * Decides whether a pending delete of a synced item may go ahead, and answers the callback with an
 * acknowledgement or an error. StartImpl opens the item by file id under the sync root drive. It
 * then checks, in order, for access denied on open, excluded attributes, root folder identity and
 * journal permissions. The first check that settles the case responds and returns. RespondOk and
 * RespondError both hand Input.CallbackData to CallbackResponder and log the reason. Exceptions
 * become an error response and are not rethrown.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using EvriLix.Shared.Utility.Handles;
using EvriLix.SyncEngine.Core.Operations;

namespace EvriLix.SyncEngine.Operations.Local.Callbacks;
internal sealed class DeleteCallbackOperation : Operation<DeleteCallbackInput> {
    private readonly IJournalPermissionCache _permissionCache;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IRalveRiaJournalInfo _journalInfo;
    private readonly IFileOperationWrapper _fileOps;

    public DeleteCallbackOperation(IJournalPermissionCache permissionCache,
        ISyncRootPathProvider pathProvider, IRalveRiaJournalInfo journalInfo,
        IFileOperationWrapper fileOps, ILogger<DeleteCallbackOperation> logger)
        : base(logger) {
        _permissionCache = permissionCache;
        _pathProvider = pathProvider;
        _journalInfo = journalInfo;
        _fileOps = fileOps;
    }

    protected override async ValueTask StartImpl(CancellationToken ct) {
        try {
            // Both handles are using declarations, so they stay open until StartImpl returns. The
            // item handle is opened by file id relative to the drive handle.
            using var driveHandle = _pathProvider.GetSyncRootDriveHandle();
            // Access None opens the item without claiming data access, and backup semantics lets
            // directories open. throwOnError false leaves any failure to be read from IsInvalid
            // and ErrorCode below.
            using var handle = new SafeWin32FileHandle(driveHandle, Input.CallbackData.FileId,
                DesiredAccess.None, FileShare.ReadWrite | FileShare.Delete,
                backupSemantics: true, isAsync: false, throwOnError: false);

            // An item that cannot be opened for lack of access is let through rather than blocked.
            if (handle.IsInvalid && handle.ErrorCode.IsWin32Error(Windows.Win32.Foundation.WIN32_ERROR.ERROR_ACCESS_DENIED)) {
                _logger.LogWarning("Could not access placeholder, letting delete go through");
                RespondOk("inaccessible placeholder");
                return;
            }

            var attributes = _fileOps.GetAttributes(handle);

            if (attributes.IsExcluded()) {
                RespondOk("excluded item");
                return;
            }

            // A journal's root folder is recognised by its JournalId equalling its NodeId. Only
            // the two top-level root journals are refused here; other items fall through to the
            // permission check.
            if (Input.CallbackData.Identity.JournalId == Input.CallbackData.Identity.NodeId &&
                (Input.CallbackData.Identity.JournalId == _journalInfo.RootJournalId ||
                 Input.CallbackData.Identity.JournalId == _journalInfo.SharedRootJournalId)) {
                var isRoot = Input.CallbackData.Identity.JournalId == _journalInfo.RootJournalId;
                _logger.LogWarning("Preventing delete a root folder for journal {Journal}",
                    isRoot ? "My Files" : "Shared with me");
                RespondError("root folder protection", new PermissionsException());
                return;
            }

            // Permissions come from the mounted root's journal when one is set, otherwise from the
            // item's own journal. For example, an item with MountedRootJournalId M and JournalId J
            // is checked against M.
            var permJournal = Input.CallbackData.Identity.MountedRootJournalId != Guid.Empty
                ? Input.CallbackData.Identity.MountedRootJournalId
                : Input.CallbackData.Identity.JournalId;
            var permissions = await _permissionCache.GetPermissionsAsync(permJournal).ConfigureAwait(false);

            // Only None and ReadOnly refuse; every other permission value approves the delete.
            if (permissions is Permissions.None or Permissions.ReadOnly) {
                _logger.LogWarning("Insufficient permissions - {Permissions}", permissions);
                RespondError("insufficient permissions", new PermissionsException());
                return;
            }

            RespondOk("approved");
        } catch (Exception ex) {
            _logger.LogWarning(ex, "Exception caught");
            RespondError("exception", ex);
        }
    }

    private void RespondOk(string reason) {
        CallbackResponder.RespondToCallback(Input.CallbackData);
        _logger.LogDebug("CB_ACK delete for `{FileId}`: {Reason}", Input.FileId, reason);
    }

    private void RespondError(string reason, Exception ex) {
        CallbackResponder.RespondToCallback(Input.CallbackData, ex);
        _logger.LogWarning("CB_NAK delete for `{FileId}`: {Reason}", Input.FileId, reason);
    }
}

/// <summary>
/// Carries the delete callback data. IAckRequiredInput exposes it as the untyped CallbackData to
/// acknowledge.
/// </summary>
internal record DeleteCallbackInput : OperationInput, IAckRequiredInput {
    public required CallbackData<DeleteCallbackParameters>
        CallbackData;

    CallbackData IAckRequiredInput.CallbackDataToAck => CallbackData;

    public override string ToString() => CallbackData.Path.ToString();
}
