/*
 * Moves a local item, found by file id, to a target path and then requests a local reconcile of
 * it. StartImpl resolves the current path through a handle opened relative to the sync-root drive,
 * and returns early when that path already matches the target. Otherwise it reopens the item by
 * path with delete rights and moves it. A vanished source aborts, other IO or access errors retry
 * after two seconds, and only a completed move requests the follow-up reconcile.
 */
using System.IO;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared.Utility.Handles;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Core.Operations;
using SafeHandle = System.Runtime.InteropServices.SafeHandle;

namespace EvriLix.SyncEngine.Operations.Local;

internal sealed class RenameLocalOperation : Core.Operations.Operation<RenameLocalInput>
{
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IOperationRequestor _operationRequestor;

    public RenameLocalOperation(
        ISyncRootPathProvider pathProvider,
        IFileOperationWrapper fileOperationWrapper,
        IOperationRequestor operationRequestor,
        ILogger<RenameLocalOperation> logger
    )
        : base(logger)
    {
        _pathProvider = pathProvider;
        _fileOperationWrapper = fileOperationWrapper;
        _operationRequestor = operationRequestor;
    }

    protected override async ValueTask StartImpl(CancellationToken ct)
    {
        // Disposed when StartImpl returns, after every open made relative to it.
        using var driveHandle = _pathProvider.GetSyncRootDriveHandle();

        string currentPath;

        try
        {
            // Opened by file id relative to the drive handle only to read the current full path,
            // and closed before the move.
            using (SafeHandle srcHandle = _fileOperationWrapper.OpenHandle(
                (SafeHandle)driveHandle,
                Input.FileId!.Value,
                DesiredAccess.GenericRead,
                FileShare.ReadWrite | FileShare.Delete,
                false))
            {
                currentPath = _fileOperationWrapper.GetFilePathByHandle(srcHandle);
            }

            // If current and target paths are the same
            // it means that we do not need to move anything
            if (currentPath.Equals(Input.TargetPath, StringComparison.InvariantCultureIgnoreCase))
            {
                // The comparison ignores case, so "A.txt" and "a.txt" count as the same path and a
                // case-only rename is skipped without a follow-up reconcile.
                _logger.LogInformation("Not moving because current and target paths are identical");
                return;
            }

            // Reopens the item by path instead of reusing the id handle, with the delete right
            // that a rename requires.
            using var syncRootHandle = new SafeWin32FileHandle(
                currentPath,
                DesiredAccess.GenericRead | DesiredAccess.GenericWrite | DesiredAccess.Delete,
                FileShare.ReadWrite | FileShare.Delete,
                overlapped: false,
                backupSemantics: true
            );

            _fileOperationWrapper.Move(syncRootHandle, Input.TargetPath);
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            // Stale FileId: the source was renamed again and then deleted.
            // Nothing left to move.
            _logger.LogInformation("Rename source `{FileId}` gone, aborting", Input.FileId!.Value);
            // Sets an Abort result and returns before the follow-up reconcile is requested.
            OperationResult = OperationResult.Abort($"Rename source {Input.FileId!.Value} gone");
            return;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogInformation(ex, "Rename of `{FileId}` blocked (hr=0x{HResult:X8}), will retry", Input.FileId!.Value, ex.HResult);
            OperationResult = OperationResult.RetryLater($"Rename {Input.FileId!.Value} blocked", after: TimeSpan.FromSeconds(2));
            return;
        }

        // Kick off post-move reconcile for the moved item
        _operationRequestor.RequestSpecificOperation(new ReconcileFromLocalInput
        {
            FileId = Input.FileId!.Value,
            Reason = "Rename follow-up",
            ParentOperationId = OperationId
        });
    }
}
