/*
 * Follows up a finished rename by asking for a local reconcile of the moved item when its new
 * parent folder is a placeholder not marked out of sync. It opens the item by file id. If that
 * fails because the item is gone or briefly inaccessible, the operation ends as a no-op. It then
 * reads whether the item is a directory and inspects the destination folder's placeholder state. A
 * missing placeholder or an out-of-sync destination ends the operation with a warning and no
 * reconcile.
 */
namespace EvriLix.SyncEngine;

using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

internal sealed class RenameCompletedCallbackOperation : Operation<RenameCompletedCallbackInput>
{
    /// <summary>
    /// Both HRESULTs exceed int.MaxValue as unsigned values, so unchecked casts give their negative
    /// int form to compare against Exception.HResult.
    /// </summary>
    private const int ErrorInvalidParameter = unchecked((int)0x80070057);
    private const int ErrorAccessDenied = unchecked((int)0x80070005);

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

    protected override ValueTask StartImpl(
        CancellationToken ct)
    {
        try
        {
            var inputParameters = Input.CallbackData;

            SafeHandle? callbackHandle;
            try
            {
                // The item is opened by its file id rather than its path, and the handle only
                // serves to read its attributes.
                callbackHandle = _pathProvider.OpenHandle(inputParameters.FileId, DesiredAccess.None, FileShare.ReadWrite | FileShare.Delete,
                    isDirectory: true);
            }
            catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
            {
                _logger.LogDebug("File `{FileId}` not found, skipping rename completion", inputParameters.FileId);
                OperationResult = SyncEngine.OperationResult.NoOp($"File {inputParameters.FileId} not found");
                return ValueTask.CompletedTask;
            }
            catch (IOException ioEx) when (ioEx.HResult == ErrorInvalidParameter)
            {
                _logger.LogDebug("File `{FileId}` deleted (invalid FileId), skipping rename completion", inputParameters.FileId);
                OperationResult = SyncEngine.OperationResult.NoOp($"File {inputParameters.FileId} deleted (invalid parameter)");
                return ValueTask.CompletedTask;
            }
            catch (Exception ex) when ((ex is IOException or UnauthorizedAccessException)
                && ex.HResult == ErrorAccessDenied)
            {
                _logger.LogDebug(ex, "File `{FileId}` transiently inaccessible during rename completion (hr=0x{HResult:X8}, mid-move), skipping; journal re-triggers",
                    inputParameters.FileId, ex.HResult);
                OperationResult = SyncEngine.OperationResult.NoOp($"File {inputParameters.FileId} transiently inaccessible during rename completion");
                return ValueTask.CompletedTask;
            }

            // The item handle stays open until the reconcile has been requested.
            using (callbackHandle)
            {
                var isDirectory = _fileOperationWrapper.GetHandleInfo(callbackHandle).Attributes
                        .HasFlag(FileAttributesEx.Directory);
                // A path with no parent throws; the outer catch turns this into a faulted task.
                var destinationFolder = Input.CallbackData.Path.Parent
                    ?? throw new InvalidOperationException(
                        $"Destination path is invalid. Input path: `{_pathHashConverter.GetHashedPath(
                                Input.CallbackData.Path)}`, FileId={
                                inputParameters.FileId}");

                var destinationFolderHandle = _fileOperationWrapper.OpenHandle(destinationFolder, DesiredAccess.None,
                    FileShare.ReadWrite | FileShare.Delete, isDirectory: true);

                using (destinationFolderHandle)
                {
                    var destinationBasicInfo = _cloudFilterApi.GetBasicPlaceholderInfo(destinationFolderHandle);
                    // Both early returns end without requesting a reconcile; only an in-sync state
                    // of False is rejected, so other states fall through.
                    if (destinationBasicInfo is null)
                    {
                        _logger.LogWarning("Move destination is not tracked placeholder");
                        return ValueTask.CompletedTask;
                    }
                    else if (destinationBasicInfo.InSyncState == FileInSyncState.False)
                    {
                        _logger.LogWarning("Move destination is not in sync");
                        return ValueTask.CompletedTask;
                    }
                }

                // The reconcile is requested for the moved item itself, with this operation as its
                // parent.
                _operationRequestor.RequestSpecificOperation<ReconcileFromLocalInput>(new()
                {
                    FileId = inputParameters.FileId,
                    Reason = "RenameCompletedCallback",
                    IsDirectory = isDirectory,
                    ParentOperationId = OperationId,
                });

                return ValueTask.CompletedTask;
            }
        }
        catch (Exception ex)
        {
            return ValueTask.FromException(ex);
        }
    }
}
