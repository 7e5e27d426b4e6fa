/*
 * Resolves a sync-root item's current path from its FileId and then deletes or moves it on disk.
 * Both public methods open a handle through the path provider only to read the full path, and then
 * work by path. Deletion sends directories to a recursive delete and everything else to
 * DeleteSingleFile, which strips read-only before deleting and notifies the shell afterwards.
 * Placeholder helpers use the Cloud Files placeholder state to decide whether an item is reverted
 * to a plain file or skipped. All work runs synchronously, and the returned tasks are already
 * completed.
 */
using System.IO;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using EvriLix.Shared.Utility.Handles;
using EvriLix.SyncEngine.Contracts;
using Windows.Win32;
using Windows.Win32.Storage.CloudFilters;
using Windows.Win32.Storage.FileSystem;
using Windows.Win32.UI.Shell;
using ICloudFilterApiV4 = EvriLix.Shared.Contracts.ICloudFilterApiV4;

namespace EvriLix.SyncEngine.Core.Services;

internal sealed partial class FileOperationService(
    ISyncRootPathProvider pathProvider,
    IFileOperationWrapper fileOps,
    ICloudFilterApiV4 cloudFilterApi,
    ILogger<FileOperationService> logger
) : IFileOperationService
{
    public Task DeleteAsync(FileId fileId, CancellationToken ct)
    {
        string fullFilePath;
        // This handle lives only for this block; it resolves the path and is disposed before the
        // item is deleted or moved, so it is not held during that work.
        using (var sourceParentHandle = pathProvider.OpenHandle(
                   fileId,
                   0,
                   FileShare.Read | FileShare.Write | FileShare.Delete,
                   true,
                   false,
                   true,
                   false))
        {
            fullFilePath = fileOps.GetFilePathByHandle(sourceParentHandle);
        }

        // Path.Exists covers both files and directories, so an item of either kind that is already
        // gone is reported and treated as a completed delete rather than an error.
        var fileExists = Path.Exists(fullFilePath);
        if (!fileExists)
        {
            logger.LogInformation("Item `{FileId}` already deleted from disk", fileId);
            return Task.CompletedTask;
        }

        var attributes = fileOps.GetAttributes(fullFilePath);
        // Only the directory bit decides the branch; every other item goes through the single-file
        // delete.
        if ((attributes & FileAttributesEx.Directory) != 0)
        {
            DeleteDirectoryRecursive(fullFilePath, true);
        }
        else
        {
            DeleteSingleFile(fullFilePath);
        }

        return Task.CompletedTask;
    }

    public Task RenameAsync(FileId fileId, string newPath, CancellationToken ct)
    {
        string fullFilePath;
        using (var sourceParentHandle = pathProvider.OpenHandle(
                   fileId,
                   0,
                   FileShare.Read | FileShare.Write | FileShare.Delete,
                   true,
                   false,
                   true,
                   false))
        {
            fullFilePath = fileOps.GetFilePathByHandle(sourceParentHandle);
        }

        // The comparison ignores case, so a target that differs from the current path only in
        // letter case counts as identical and nothing is moved.
        if (fullFilePath.Equals(newPath, StringComparison.InvariantCultureIgnoreCase))
        {
            logger.LogDebug("Not moving `{FileId}` because current and target paths are identical", fileId);
            return Task.CompletedTask;
        }

        // A second handle with delete access is opened on the resolved path for the move; backup
        // semantics let this open succeed for directories as well as files.
        using var sourceHandle = new SafeWin32FileHandle(
            fullFilePath,
            DesiredAccess.Delete | DesiredAccess.Read | DesiredAccess.Write,
            FileShare.Read | FileShare.Write | FileShare.Delete,
            false,
            backupSemantics: true);

        fileOps.Move(sourceHandle, newPath);

        return Task.CompletedTask;
    }

    private void DeleteSingleFile(string path)
    {
        // Read-only is cleared before the delete, since a read-only file cannot be deleted by
        // path.
        StripReadOnlyIfNeeded(path);

        try
        {
            fileOps.Delete(path);
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
        {
            // NTSTATUS 0xC0000056 surfaces as IOException on a delete-pending file being staged for deletion by
            // concurrent operation; treat as a no-op when the file is no longer on disk.
            if (fileOps.FileExists(path))
            {
                throw;
            }

            logger.LogDebug("`{Path}` already deleted by concurrent operation", path);
        }

        // The shell is notified of the delete even when a concurrent operation removed the file
        // first.
        ShellChangeNotify.NotifyChange(
            SHCNE_ID.SHCNE_DELETE,
            path);
    }

    /// <summary>
    /// Reverts a placeholder that is safe to revert or skips one that is incompatible with revert. Returns whether
    /// the file was reverted, skipped, or neither.
    /// </summary>
    private PreserveResult TryPreserveFile(CF_PLACEHOLDER_STATE state, string fullFilePath)
    {
        // Skip reverting partially-hydrated files — reverting them causes data loss
        bool isPlaceholder = state.HasFlag(CF_PLACEHOLDER_STATE.CF_PLACEHOLDER_STATE_PLACEHOLDER);
        // Example: a placeholder flagged neither partial nor in sync is reverted; a placeholder
        // that is also in sync returns NotPreserved; a non-placeholder item that is not in sync is
        // Skipped; any partial state returns NotPreserved before the other flags are checked.
        bool isPartial = state.HasFlag(CF_PLACEHOLDER_STATE.CF_PLACEHOLDER_STATE_PARTIAL);
        bool isInSync = state.HasFlag(CF_PLACEHOLDER_STATE.CF_PLACEHOLDER_STATE_IN_SYNC);

        if (isPartial)
        {
            return PreserveResult.NotPreserved;
        }

        if (isPlaceholder && !isInSync)
        {
            logger.LogDebug("Reverting `{Path}`", fullFilePath);

            using var placeholderFileHandle = new SafeWin32FileHandle(
                fullFilePath,
                DesiredAccess.Read,
                FileShare.Read | FileShare.Write | FileShare.Delete,
                false,
                backupSemantics: true);

            // ThrowOnFailure turns a failed revert into an exception, so Reverted is returned only
            // after the revert succeeded and the shell was told the item changed.
            PInvoke.CfRevertPlaceholder(placeholderFileHandle, CF_REVERT_FLAGS.CF_REVERT_FLAG_NONE).ThrowOnFailure();
            ShellChangeNotify.NotifyChange(SHCNE_ID.SHCNE_UPDATEITEM,
                fullFilePath);

            return PreserveResult.Reverted;
        }

        if (!isInSync)
        {
            logger.LogDebug("Skipping `{Path}` — not in sync (state: {State})", fullFilePath, state);
            return PreserveResult.Skipped;
        }

        return PreserveResult.NotPreserved;
    }

    private void RevertDirectoryPlaceholder(string fullPath)
    {
        using var dir = new SafeWin32FileHandle(
            fullPath,
            DesiredAccess.Read,
            FileShare.Read,
            false,
            backupSemantics: true);

        // Only directories carrying a cloud tag are reverted; a plain directory is left untouched.
        if (cloudFilterApi.HasCloudTag(dir))
        {
            PInvoke.CfRevertPlaceholder(dir, CF_REVERT_FLAGS.CF_REVERT_FLAG_NONE).ThrowOnFailure();
        }
    }

    /// <summary>
    /// Strips the read only attribute from a file if it has it. Cloud Files sets the read-only attribute on files as
    /// DRM protection - we don't need such DRM, and our recursive operations can't touch such files. It is important to
    /// clear this attribute before belatedly deleting - this must be done at the very-last moment, remaining checks or
    /// actions taken cannot be RO-dependant.
    /// </summary>
    private static void StripReadOnlyIfNeeded(string path)
    {
        var attrs = File.GetAttributes(path);
        if (attrs.HasFlag(System.IO.FileAttributes.ReadOnly))
        {
            // Only the ReadOnly bit is cleared and every other attribute is written back
            // unchanged, so for example ReadOnly|Archive becomes Archive.
            PInvoke.SetFileAttributes(path,
                (FILE_FLAGS_AND_ATTRIBUTES)((int)attrs & ~(int)System.IO.FileAttributes.ReadOnly));
        }
    }

    /// <summary>
    /// Outcome of TryPreserveFile: NotPreserved for partial files and in-sync items, Skipped for
    /// items not in sync that are not placeholders, Reverted after a successful revert.
    /// </summary>
    private enum PreserveResult
    {
        NotPreserved,
        Skipped,
        Reverted,
    }
}
