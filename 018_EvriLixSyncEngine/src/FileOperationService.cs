using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Storage.CloudFilters;
using Windows.Win32.UI.Shell;

namespace EvriLix.SyncEngine;

/// <summary>
/// Executes file operations that the Windows Cloud Filter API does not handle.
/// </summary>
internal sealed partial class FileOperationService : IFileOperationService {
  private enum PreserveResult {
    /// <summary>Delete normally.</summary>
    NotPreserved,

    /// <summary>Not in sync and not a revertible placeholder — left alone.</summary>
    Skipped,

    /// <summary>Placeholder successfully reverted.</summary>
    Reverted
  }

  private readonly ISyncRootPathProvider _pathProvider;
  private readonly IFileOperationWrapper _fileOps;
  private readonly ICloudFilterApiV4 _cloudFilterApi;
  private readonly IViewOnlyAclLift _viewOnlyAclLift;
  private readonly IViewOnlyAcl _viewOnlyAcl;
  private readonly ILogger<FileOperationService> _logger;

  public FileOperationService(
    ISyncRootPathProvider pathProvider,
    IFileOperationWrapper fileOps,
    ICloudFilterApiV4 cloudFilterApi,
    IViewOnlyAclLift viewOnlyAclLift,
    IViewOnlyAcl viewOnlyAcl,
    ILogger<FileOperationService> logger) {
    _viewOnlyAcl = viewOnlyAcl;
    _pathProvider = pathProvider;
    _fileOps = fileOps;
    _cloudFilterApi = cloudFilterApi;
    _viewOnlyAclLift = viewOnlyAclLift;
    _logger = logger;
  }

  public Task DeleteAsync(FileId fileId, CancellationToken ct) {
    LocalPath fullFilePath;
    using (SafeHandle handle = _pathProvider.OpenHandle(
             fileId,
             0,
             FileShare.ReadWrite | FileShare.Delete,
             retryDriveAccess: true,
             forceExtendedLengthPath: false,
             includePhantomPlaceholders: true,
             requireVisibleDrive: false)) {
      fullFilePath = _fileOps.GetFilePathByHandle(handle);
    }

    // A handle resolved to a path whose item is already gone counts as done, not as a failure.
    if (!_fileOps.ValidItemExists(fullFilePath)) {
      _logger.LogInformation("Item `{FileId}` already deleted from disk", fileId);
      return Task.CompletedTask;
    }

    if (_fileOps.GetAttributes(fullFilePath).HasFlag(FileAttributes.Directory))
      DeleteDirectoryRecursive(fullFilePath, true);
    else
      DeleteSingleFile(fullFilePath);

    return Task.CompletedTask;
  }

  public async Task RenameAsync(FileId fileId, LocalPath newPath, CancellationToken ct) {
    LocalPath currentPath;
    using (SafeHandle handle = _pathProvider.OpenHandle(
             fileId,
             0,
             FileShare.ReadWrite | FileShare.Delete,
             retryDriveAccess: true,
             forceExtendedLengthPath: false,
             includePhantomPlaceholders: true,
             requireVisibleDrive: false)) {
      currentPath = _fileOps.GetFilePathByHandle(handle);
    }

    // Skips the lift and move entirely when there is nothing to move.
    if (currentPath == newPath) {
      _logger.LogDebug("Not moving `{FileId}` because current and target paths are identical", fileId);
      return;
    }

    // Read before the move, because afterwards the item is no longer at this path.
    bool isDirectory = _fileOps.GetAttributes(currentPath).HasFlag(FileAttributes.Directory);

    // The view-only deny the file may carry is lifted for the open and
    // restored right after it, so the sync's own rename goes through.
    await _viewOnlyAclLift.RunLiftedAsync(
      RenameLiftTargets(fileId, isDirectory, newPath),
      () => {
        using SafeHandle sourceHandle = _fileOps.OpenHandle(
          currentPath,
          DesiredAccess.DELETE,
          FileShare.ReadWrite | FileShare.Delete);
        _fileOps.Move(sourceHandle, newPath);
        return Task.CompletedTask;
      }).ConfigureAwait(false);

    // The moved file keeps its ACL, so a view-only file carries its deny into
    // the new path; tell the shell its attributes changed.
    if (_viewOnlyAcl.ReadDeniedRights(newPath, isDirectory) is { } carried and
        carried > 0)
      ShellChangeNotify.NotifyChange(SHCNE_ID.SHCNE_ATTRIBUTES, newPath);
  }

  /// <summary>
  /// The rename's acl lift targets: its own file, plus the parent it lands in
  /// when that parent's file id can be resolved.
  /// </summary>
  private IReadOnlyList<ViewOnlyLiftTarget> RenameLiftTargets(
    FileId fileId,
    bool isDirectory,
    LocalPath newPath) {
    var targets = new List<ViewOnlyLiftTarget>(2) {
      new() { FileId = fileId, IsDirectory = isDirectory },
    };

    // A root path has no parent, so only the item itself is lifted.
    if (newPath.Parent is not { } parent) return targets;
    try {
      targets.Add(new ViewOnlyLiftTarget { FileId = _fileOps.GetFileId(parent), IsDirectory = true });
    } catch (Exception ex) {
      // The parent lift is best effort; the rename still runs with only the item's own target.
      _logger.LogDebug(ex, "Could not resolve the file id of the folder `{FileId}` is moving into", fileId);
    }

    return targets;
  }

  private void DeleteSingleFile(LocalPath path) {
    ClearDeleteBlockers(path, isDirectory: false);

    try {
      _fileOps.Delete(path);
    } catch (Exception ex) when (ex is UnauthorizedAccessException or IOException) {
      // If the file is genuinely gone, that's fine (already deleted by another
      // operation). Otherwise surface it.
      if (_fileOps.FileExists(path))
        throw;

      _logger.LogDebug("`{Path}` already deleted by concurrent operation", path.ToString());
    }

    // Windows doesn't notify Explorer when files are deleted programmatically.
    ShellChangeNotify.NotifyChange(SHCNE_ID.SHCNE_DELETE, path);
  }

  /// <summary>
  /// Partial placeholders are deleted normally. A placeholder that is not in
  /// sync is reverted to a plain item; anything else not in sync is skipped.
  /// In-sync items are deleted normally.
  /// </summary>
  private PreserveResult TryPreserveFile(CF_PLACEHOLDER_STATE state, LocalPath fullFilePath) {
    // A partial placeholder holds no complete local data worth keeping, so it is deleted like any
    // other item.
    if (state.HasFlag(CF_PLACEHOLDER_STATE.CF_PLACEHOLDER_STATE_PARTIAL)) return PreserveResult.NotPreserved;

    if (state.HasFlag(CF_PLACEHOLDER_STATE.CF_PLACEHOLDER_STATE_PLACEHOLDER) &&
        !state.HasFlag(CF_PLACEHOLDER_STATE.CF_PLACEHOLDER_STATE_IN_SYNC)) {
      _logger.LogDebug("Reverting `{Path}`", fullFilePath);
      using SafeHandle? handle = _fileOps.OpenHandle(fullFilePath, DesiredAccess.GENERIC_READ, FileShare.ReadWrite | FileShare.Delete);
      // Reverting turns the placeholder into a plain local item, keeping its unsynced content out
      // of the delete.
      HRESULT hr = PInvoke.CfRevertPlaceholder(handle, CF_REVERT_FLAGS.CF_REVERT_FLAG_NONE);
      hr.ThrowOnFailure();
      return PreserveResult.Reverted;
    }

    if (!state.HasFlag(CF_PLACEHOLDER_STATE.CF_PLACEHOLDER_STATE_IN_SYNC)) {
      _logger.LogDebug("Skipping `{Path}` — not in sync (state: {State})", fullFilePath, state);
      return PreserveResult.Skipped;
    }

    return PreserveResult.NotPreserved;
  }

  /// <summary>
  /// Only acts on a still-present placeholder: an item that no longer carries
  /// a cloud tag is left as it is.
  /// </summary>
  private void RevertDirectoryPlaceholder(LocalPath fullPath) {
    using SafeHandle? handle = _fileOps.OpenHandle(fullPath, DesiredAccess.GENERIC_READ, FileShare.Read);
    // An item without a cloud tag is not a placeholder, so reverting is skipped instead of
    // failing.
    if (_cloudFilterApi.HasCloudTag(handle)) PInvoke.CfRevertPlaceholder(handle, CF_REVERT_FLAGS.CF_REVERT_FLAG_NONE).ThrowOnFailure();
  }

  // Prepares the file's ACL for the delete and clears the read-only attribute.
  private void ClearDeleteBlockers(LocalPath path, bool isDirectory) {
    // No ACL I/O before this check: on a remote drive every ACL or attribute
    // call can hang.
    FileSystemHelper.ThrowIfRemoteDrive(path);

    // Lifts the file's view-only deny before the attribute read below.
    _viewOnlyAcl.ApplyDeny(path, isDirectory, denied: false);

    string win32 = path.ForWin32();
    FileAttributes attributes = File.GetAttributes(win32);
    // Clears only the read-only bit (0x1) and keeps every other attribute as it was.
    if (attributes.HasFlag(FileAttributes.ReadOnly))
      PInvoke.SetFileAttributes(win32, (Windows.Win32.Storage.FileSystem.FILE_FLAGS_AND_ATTRIBUTES)((int)attributes & ~0x1));
  }
}
