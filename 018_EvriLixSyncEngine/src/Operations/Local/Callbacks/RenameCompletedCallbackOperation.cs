/*
 * Handles a rename-completed callback. It checks that the renamed item still exists and that its
 * new parent directory is a tracked, in-sync placeholder, then requests a ReconcileFromLocal
 * operation for the item. The item is opened by FileId, and its attributes decide whether the
 * reconcile treats it as a directory. The destination directory is opened by path so its
 * placeholder info can be read. A missing, deleted or momentarily inaccessible item ends the
 * operation as NoOp; an untracked or not-in-sync destination ends it after a warning, and the
 * reconcile runs separately, linked back through ParentOperationId.
 */
using System.IO;
using System.Runtime.InteropServices;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Core.Operations;
using Microsoft.Extensions.Logging;
using IFileOperationWrapper = EvriLix.Shared.Contracts.IFileOperationWrapper;
using ISyncRootPathProvider = EvriLix.Shared.Contracts.ISyncRootPathProvider;

namespace EvriLix.SyncEngine.Operations.Local.Callbacks;

internal sealed class RenameCompletedCallbackOperation
    : Operation<RenameCompletedCallbackInput>
{
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ICloudFilterApiV4 _cloudFilterApi;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IOperationRequestor _operationRequestor;
    private readonly IPathHashConverter _pathHashConverter;

    public RenameCompletedCallbackOperation(
        IFileOperationWrapper fileOperationWrapper,
        ICloudFilterApiV4 cloudFilterApi,
        ISyncRootPathProvider pathProvider,
        IOperationRequestor operationRequestor,
        IPathHashConverter pathHashConverter,
        ILogger<RenameCompletedCallbackOperation> logger)
        : base(logger)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _cloudFilterApi = cloudFilterApi;
        _pathProvider = pathProvider;
        _operationRequestor = operationRequestor;
        _pathHashConverter = pathHashConverter;
    }

    /// <summary>
    /// Runs synchronously and returns an already completed ValueTask. The outer catch turns any
    /// unexpected exception into a faulted ValueTask instead of throwing from the call.
    /// </summary>
    protected override ValueTask
    StartImpl(System.Threading.CancellationToken ct)
    {
        try
        {
            var data = Input.CallbackData;

            SafeHandle openedHandle;
            try
            {
                // The item is opened by FileId rather than by path, so it is found at its new
                // location. DesiredAccess.None with all three share flags only reads metadata and
                // leaves other opens of the file possible.
                openedHandle = _pathProvider.OpenHandle(
                    data.FileId,
                    DesiredAccess.None,
                    FileShare.Read | FileShare.Write | FileShare.Delete,
                    true, false, true, false);
            }
            catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException)
            {
                // The renamed item no longer exists, so there is nothing to reconcile. Recording
                // NoOp and returning ends the operation without an error.
                _logger.LogDebug(
                    "File `{FileId}` not found, skipping rename completion",
                    data.FileId);
                OperationResult = OperationResult.NoOp($"File {data.FileId} not found");
                return ValueTask.CompletedTask;
            }
            // An invalid FileId (E_INVALIDARG) means the file has been deleted meanwhile.
            catch (IOException e) when (e.HResult == unchecked((int)0x80070057))
            {
                _logger.LogDebug(
                    "File `{FileId}` deleted (invalid FileId), skipping rename completion",
                    data.FileId);
                OperationResult = OperationResult.NoOp($"File {data.FileId} deleted (invalid parameter)");
                return ValueTask.CompletedTask;
            }
            // Access denied while the file is still being moved.
            catch (Exception e) when ((e is IOException or UnauthorizedAccessException)
                                      && e.HResult == unchecked((int)0x80070005))
            {
                // The log message relies on a later journal event to trigger the work again, so
                // this attempt simply ends as NoOp.
                _logger.LogDebug(
                    e,
                    "File `{FileId}` transiently inaccessible during rename completion (hr=0x{HResult:X8}, mid-move), skipping; journal re-triggers",
                    data.FileId,
                    e.HResult);
                OperationResult = OperationResult.NoOp($"File {data.FileId} transiently inaccessible during rename completion");
                return ValueTask.CompletedTask;
            }

            // The using block disposes the item handle after its attributes are read and the
            // reconcile is requested, including on the early returns below.
            using (openedHandle)
            {
                var handleInfo = _fileOperationWrapper.GetHandleInfo(openedHandle);

                // The parent directory comes from the callback path, which is the new location.
                // Path.GetDirectoryName returns null for a root such as C:\, which leaves no
                // parent to check and is treated as an error.
                var dir = Path.GetDirectoryName(Input.CallbackData.Path.ToString());
                if (dir == null)
                {
                    // The message carries the hashed form of the path, not the plain path.
                    throw new InvalidOperationException(
                        $"Destination path is invalid. Input path: " +
                        $"`{_pathHashConverter.GetHashedPath(Input.CallbackData.Path)}`, FileId={data.FileId}");
                }

                using var handle = _fileOperationWrapper.OpenHandle(
                    dir,
                    DesiredAccess.None,
                    FileShare.Read | FileShare.Write | FileShare.Delete,
                    false);
                // A null result is taken to mean the destination directory is not a tracked
                // placeholder. The operation then returns without requesting a reconcile.
                var identity = _cloudFilterApi.GetBasicPlaceholderInfo(handle);
                if (identity == null)
                {
                    _logger.LogWarning("Move destination is not tracked placeholder");
                    return ValueTask.CompletedTask;
                }

                // A destination whose InSyncState is None is skipped too, so reconciliation is
                // requested only under an in-sync parent.
                if (identity.InSyncState == FileInSyncState.None)
                {
                    _logger.LogWarning("Move destination is not in sync");
                    return ValueTask.CompletedTask;
                }

                // ParentOperationId ties the requested reconcile to this operation. IsDirectory
                // comes from the attributes read through the item's own handle, not the
                // directory's.
                _operationRequestor
                    .RequestSpecificOperation(new ReconcileFromLocalInput
                    {
                        FileId = data.FileId,
                        Reason = "RenameCompletedCallback",
                        IsDirectory = handleInfo.Attributes.HasFlag(FileAttributesEx.Directory),
                        ParentOperationId = OperationId,
                    });
            }
        }
        catch (Exception e)
        {
            return ValueTask.FromException(e);
        }
        return ValueTask.CompletedTask;
    }
}
