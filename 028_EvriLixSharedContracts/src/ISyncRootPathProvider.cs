using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

/// <summary>
///     Exposes the stable identity of the local Locker root and conversions that depend on it.
/// </summary>
public interface ISyncRootPathProvider {
    LocalPath GetRootPath();
    bool IsSyncRootInSystemDrive();
    SafeHandleReference GetSyncRootDriveHandle();
    SafeHandleReference GetSyncRootHandle();
    string ToTreePath(LocalPath path);

    /// <summary>
    /// Convenience overload; the string goes through LocalPath.Parse before the LocalPath overload
    /// does the conversion.
    /// </summary>
    string ToTreePath(string path) => this.ToTreePath(LocalPath.Parse(path));

    LocalPath FromTreePath(string path);
    LocalPath FromAncestors(Node[] ancestors);
    bool IsInRoot(LocalPath path);

    /// <summary>
    /// Same as the LocalPath overload after parsing, so both forms answer alike for one path.
    /// </summary>
    bool IsInRoot(string path) => this.IsInRoot(LocalPath.Parse(path));

    LocalPath GetLockerPathFromAbsoluteFilePath(LocalPath path);

    LocalPath GetLockerPathFromAbsoluteFilePath(string path)
        => this.GetLockerPathFromAbsoluteFilePath(LocalPath.Parse(path));

    string GetLockerNameFromAbsolutePath(LocalPath path);

    string GetLockerNameFromAbsolutePath(string path) => this.GetLockerNameFromAbsolutePath(LocalPath.Parse(path));

    /// <summary>
    /// Must run before the root-dependent getters, since the root is set up per user id.
    /// </summary>
    void InitSyncRootInfo(int userId);
    /// <summary>
    /// Resolves the root's FileId separately from InitSyncRootInfo, so GetSyncRootFileId depends on
    /// this having run.
    /// </summary>
    void ResolveSyncRootFileId();

    /// <summary>
    ///     Gets the drive journal ID for the currently selected Locker volume.
    /// </summary>
    public ulong GetSyncRootDriveJournalId();

    /// <summary>
    /// Identity of the root folder itself, used by FileIdCacheView as the chain end where an entry
    /// is its own parent.
    /// </summary>
    FileId GetSyncRootFileId();
    FileId GetTrashBinFileId();

    /// <summary>
    ///     Opens a file descriptor for the given FileId. Returns a SafeHandle(SafeFileHandle in .NET) on success. On
    ///     failure,
    ///     returns null-owning handle if <paramref name="throwOnError" /> is false, otherwise throws.
    /// </summary>
    System.Runtime.InteropServices.SafeHandle OpenHandle(
        FileId fileId,
        DesiredAccess access = default,
        FileShare fileShare = FileShare.ReadWrite | FileShare.Delete,
        bool backupSemantics = true,
        bool isAsync = false,
        bool throwOnError = true,
        bool openReparsePoint = false
    );

    /// <summary>
    ///     Returns the absolute path of the Trash Bin (Recycle Bin on Windows, .Trash folder on
    ///     macOS).
    /// </summary>
    LocalPath GetTrashBinPath();
}
