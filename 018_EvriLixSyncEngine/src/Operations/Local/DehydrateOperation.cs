/*
 * Turns a synced file back into a cloud-only placeholder by dropping its local content. StartImpl
 * opens the file by id to read its placeholder state. It ends with NoOp when the file is not a
 * placeholder, or Abort when it is not in sync. Otherwise it resolves the path and removes the
 * Zone.Identifier stream. It then dehydrates through an exclusive handle and asks for a retry when
 * the file cannot be opened.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.Shared.Utility.Handles;
using EvriLix.SyncEngine.Core.Operations;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using ICloudFilterApiV4 = EvriLix.Shared.Contracts.ICloudFilterApiV4;

namespace EvriLix.SyncEngine.Operations.Local;

internal sealed class DehydrateOperation : Operation<DehydrateInput> {

    private readonly ISyncRootPathProvider _pathProvider;

    private readonly IFileOperationWrapper _fileOperationWrapper;

    private readonly ICloudFilterApiV4 _cloudFilterApi;

    public DehydrateOperation(ISyncRootPathProvider pathProvider, IFileOperationWrapper fileOperationWrapper, ICloudFilterApiV4 cloudFilterApi, ILogger<DehydrateOperation> logger) : base(logger) {
        _pathProvider = pathProvider;
        _fileOperationWrapper = fileOperationWrapper;
        _cloudFilterApi = cloudFilterApi;
    }

    protected override ValueTask StartImpl(CancellationToken ct) {
        string path;
        // Opening with no data access and wide sharing reads placeholder state without needing
        // rights to the content, and backupSemantics lets the id also name a directory.
        using (SafeHandle safeHandle = _pathProvider.OpenHandle(Input.FileId!.Value, DesiredAccess.None, FileShare.ReadWrite | FileShare.Delete, backupSemantics: true, isAsync: false, throwOnError: true))
        {
            BasicPlaceholderInfo<FileIdentityV4> basicPlaceholderInfo = _cloudFilterApi.GetBasicPlaceholderInfo(safeHandle);
            if (basicPlaceholderInfo is null)
            {
                OperationResult = OperationResult.NoOp("not a placeholder");
                return ValueTask.CompletedTask;
            }

            // Only InSync content matches the cloud copy, so dehydrating anything else could
            // discard local changes not yet uploaded.
            if (basicPlaceholderInfo.InSyncState != FileInSyncState.InSync)
            {
                OperationResult = OperationResult.Abort("not InSync, unsafe to dehydrate");
                return ValueTask.CompletedTask;
            }
            // The path is taken here because the later opens go by name, not by id.
            path = _fileOperationWrapper.GetFilePathByHandle(safeHandle);
        }
        // Runs before dehydration; its failures are only logged and never stop the operation.
        TryStripZoneIdentifier(path);
        try
        {
            using SafeWin32FileHandle safeWin32FileHandle = new SafeWin32FileHandle(path, DesiredAccess.GenericRead | DesiredAccess.GenericWrite, FileShare.None, overlapped: false, backupSemantics: true);
            _cloudFilterApi.DehydratePlaceholder(safeWin32FileHandle);
        }
        catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
        {
            _logger.LogInformation(exception, "Dehydration failed for `{FileId}`, will retry", Input.FileId!.Value);
            OperationResult = OperationResult.RetryLater("file locked or inaccessible");
            return ValueTask.CompletedTask;
        }
        _logger.LogDebug("Dehydrated `{FileId}`", Input.FileId!.Value);
        return ValueTask.CompletedTask;
    }

    private void TryStripZoneIdentifier(string path) {
        try
        {
            // Appending the stream name targets the file's alternate data stream, so the delete
            // through this handle removes that stream rather than the file.
            string text = path + ":Zone.Identifier";
            using SafeWin32FileHandle input = new SafeWin32FileHandle(text, DesiredAccess.Delete, FileShare.ReadWrite | FileShare.Delete, overlapped: false, backupSemantics: true);
            _fileOperationWrapper.Delete(input);
        }
        catch (FileNotFoundException)
        {
            _logger.LogInformation("Could not find file for stripping Zone.Identifier for `{FileId}`", Input.FileId!.Value);
        }
        catch (Exception exception)
        {
            _logger.LogInformation(exception, "Could not strip Zone.Identifier for `{FileId}`", Input.FileId!.Value);
        }
    }
}
