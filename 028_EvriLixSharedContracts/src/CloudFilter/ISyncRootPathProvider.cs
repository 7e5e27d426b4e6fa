using System.Runtime.InteropServices;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.Shared.Contracts.CloudFilter;

/// <summary>
/// Converts between absolute paths under the sync root and tree-relative paths.
/// </summary>
public interface ISyncRootPathProvider
{
    string GetRootPath();

    bool IsSyncRootInSystemDrive();

    SafeHandleReference GetSyncRootDriveHandle();

    /// <summary>
    /// ToTreePath and FromTreePath are inverses for paths inside the root.
    /// </summary>
    string ToTreePath(string path);

    string FromTreePath(string path);

    string FromAncestors(Node[] ancestors);

    bool IsInRoot(string path);

    string GetLockerPathFromAbsoluteFilePath(string path);

    string GetLockerNameFromAbsolutePath(string path);

    /// <summary>
    /// Must run before the sync root FileId or journal id is read.
    /// </summary>
    void InitSyncRootInfo(int userId);

    void ResolveSyncRootFileId();

    /// <summary>
    /// This journal id identifies the drive's change journal, used to tell journal ids apart.
    /// </summary>
    ulong GetSyncRootDriveJournalId();

    FileId GetSyncRootFileId();

    FileId GetTrashBinFileId();

    /// <summary>
    /// Opens by FileId, not by path, so the handle stays valid across renames.
    /// </summary>
    SafeHandle OpenHandle(
        FileId fileId,
        DesiredAccess access = 0,
        // FILE_SHARE_READ | FILE_SHARE_WRITE | FILE_SHARE_DELETE.
        // Required to prevent ERROR_SHARING_VIOLATION (32) if other apps (e.g. Explorer) touched the files while the handle is open.
        FileShare fileShare = FileShare.Read | FileShare.Write | FileShare.Delete, // ~0x4|0x2|0x1.
        bool backupSemantics = true, // FILE_FLAG_BACKUP_SEMANTICS (~0x02000000) required for opening the directory handles.
        bool isAsync = false, // FILE_FLAG_OVERLAPPED (~0x40000000) enables asynchronous I/O.
        bool throwOnError = true,
        bool openReparsePoint = false // FILE_FLAG_OPEN_REPARSE_POINT (~0x00200000).
    );

    string GetTrashBinPath();
}
