/*
 * Works out and holds where the current user's sync root lives, and converts between absolute
 * local paths and the sync engine's relative tree paths. When a CurrentUserSetMessage arrives,
 * Handle runs InitSyncRootInfo and retries it while the change journal is being rebuilt. That run
 * checks that the app drive is NTFS, picks the root folder, opens a drive handle, reads the
 * journal id and the Recycle Bin file id, and stores everything in one SyncRootInfo. Every getter
 * reads that shared object and throws InvalidOperationException until it exists. The root
 * directory handle and its file id are reopened through ResolveSyncRootFileId whenever they are
 * missing or invalid. Most setup failures show a message and end the application; cancellation is
 * only logged.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.Shared.Services;
using EvriLix.Shared.Utility.Handles;

namespace EvriLix.CloudFilter;

/// <summary>
/// Serves both path-provider contracts. The LocalPath-based one is implemented directly, and the
/// sync engine's string-based copy is implemented explicitly near the end of the class by
/// converting to and from LocalPath.
/// </summary>
internal class SyncRootPathProvider : ISyncRootPathProvider, Shared.Contracts.CloudFilter.ISyncRootPathProvider, INotificationHandler<CurrentUserSetMessage>
{
    // Must be redefined because CloudFilter depends on Host.
    // It is the same in Host.SyncRootPathProvider
    private const string SYNC_ROOT_DIRECTORY_NAME = "EvriLix Volumes";

    // How long initialization waits between attempts while the volume change journal is being
    // deleted and created again.
    internal static readonly TimeSpan JournalRebuildDelay = TimeSpan.FromSeconds(2);

    // The HRESULT Windows returns while the change journal is being deleted and created again.
    private const int JournalDeleteInProgress = unchecked((int)0x8007049A);

    // How many times initialization retries around a journal rebuild before giving up. The wait
    // between those tries is set by JournalRebuildDelay.
    internal const int JournalRebuildAttempts = 10;

    private readonly IExceptionHandler<SyncRootPathProvider> _exceptionHandler;
    private readonly IEnvironmentWrapper _environmentWrapper;
    private readonly IMessageBoxWrapper _messageBoxWrapper;
    private readonly IDriveRetriever _driveRetriever;
    private readonly IMediator _mediator;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    /// <summary>
    /// Journal-rebuild waits go through this rather than through a timer of the class's own.
    /// </summary>
    private readonly IRetryDelay _retryDelay;
    private readonly ILogger<SyncRootPathProvider> _logger;

    /// <summary>
    /// Null until InitSyncRootInfo completes, whether it is called directly or through Handle. It
    /// is replaced as a whole on each run, so readers never see a mix of two runs.
    /// </summary>
    protected SyncRootInfo? _syncRootInfo;

    public SyncRootPathProvider(
        IExceptionHandler<SyncRootPathProvider> exceptionHandler,
        IEnvironmentWrapper environmentWrapper,
        IMessageBoxWrapper messageBoxWrapper,
        IDriveRetriever driveRetriever,
        IMediator mediator,
        IFileOperationWrapper fileOperationWrapper,
        IRetryDelay retryDelay,
        ILogger<SyncRootPathProvider> logger
    )
    {
        _environmentWrapper = environmentWrapper;
        _messageBoxWrapper = messageBoxWrapper;
        _driveRetriever = driveRetriever;
        _exceptionHandler = exceptionHandler;
        _mediator = mediator;
        _fileOperationWrapper = fileOperationWrapper;
        _retryDelay = retryDelay;
        _logger = logger;
    }

    /// <summary>
    /// The tree-path conversions below all start from this root, so they also throw
    /// InvalidOperationException before a user is set.
    /// </summary>
    public LocalPath GetRootPath()
    {
        if (_syncRootInfo == null)
        {
            throw new InvalidOperationException("User is not set, can't get sync root path");
        }
        return _syncRootInfo.SyncRoot;
    }

    public bool IsSyncRootInSystemDrive()
    {
        if (_syncRootInfo == null)
        {
            throw new InvalidOperationException("User is not set, can't get sync root path");
        }
        return _syncRootInfo.InSystemDrive;
    }

    /// <summary>
    /// Hands out a reference to the drive handle owned by SyncRootInfo. The caller disposes the
    /// reference, as OpenHandle does with using.
    /// </summary>
    public SafeHandleReference GetSyncRootDriveHandle()
    {
        if (_syncRootInfo == null)
        {
            throw new InvalidOperationException("User is not set, can't get sync root drive handle");
        }
        return _syncRootInfo.DriveHandle.GetReference();
    }

    /// <summary>
    /// DirectoryHandle is null after InitSyncRootInfo if the root folder did not exist yet, so this
    /// may be the first place it is opened.
    /// </summary>
    public SafeHandleReference GetSyncRootHandle()
    {
        if (_syncRootInfo == null)
        {
            throw new InvalidOperationException("User is not set, can't get sync root handle");
        }

        // Reopen the directory handle when it is missing or invalid.
        EnsureDirectoryHandle();

        return _syncRootInfo.DirectoryHandle.GetReference();
    }

    public ulong GetSyncRootDriveJournalId()
    {
        if (_syncRootInfo == null)
        {
            throw new InvalidOperationException("User is not set, can't get sync root drive journal id");
        }
        return _syncRootInfo.DriveJournalId;
    }

    public FileId GetSyncRootFileId()
    {
        if (_syncRootInfo == null)
        {
            throw new InvalidOperationException("User is not set, can't get sync root file id");
        }

        // Reopen the directory handle when it is missing or invalid, which also refreshes the file id.
        EnsureDirectoryHandle();
        return _syncRootInfo.SyncRootFileId;
    }

    /// <summary>
    /// Holds default when the Recycle Bin could not be read during initialization; see
    /// TryGetTrashBinFileId.
    /// </summary>
    public FileId GetTrashBinFileId()
    {
        if (_syncRootInfo == null)
        {
            throw new InvalidOperationException("User is not set, can't get trash bin file id");
        }

        return _syncRootInfo.DriveTrashBinFileId;
    }

    public LocalPath GetTrashBinPath()
    {
        if (_syncRootInfo == null)
        {
            throw new InvalidOperationException("User is not set, can't get trash bin path");
        }

        return _syncRootInfo.DriveTrashBinPath;
    }

    /// <summary>
    /// Opens a handle to the file with the given FileId.
    /// This is a limited alternative to <see cref="Shared.Contracts.IFileOperationWrapper" />'s OpenHandle that requires a FileId instead of a full LocalPath,
    /// for Providers that cannot store LocalPath.
    /// </summary>
    public SafeHandle OpenHandle(
        FileId fileId,
        DesiredAccess access = DesiredAccess.None,
        FileShare fileShare = FileShare.Read | FileShare.Write | FileShare.Delete,
        bool backupSemantics = true,
        bool isAsync = false,
        bool throwOnError = true,
        bool openReparsePoint = false
    )
    {
        // The file id is opened relative to the sync root's drive handle and is cast to long for
        // SafeWin32FileHandle. The drive reference is disposed when the method returns, after the
        // new handle has been built.
        using var driveHandle = GetSyncRootDriveHandle();
        return new SafeWin32FileHandle(
            driveHandle!,
            (long)fileId,
            access,
            fileShare,
            backupSemantics,
            isAsync,
            throwOnError,
            openReparsePoint
        );
    }

    public string ToTreePath(LocalPath path)
    {
        return Path.GetRelativePath(
            GetRootPath().ToString(),
            path.ToString()
        ).Replace('\\', '/'); // EvriLix tree path is relative and uses '/' as separator
    }

    /// <summary>
    /// An empty string, "." or "/" all map back to the root, so "." from ToTreePath round-trips.
    /// Anything else, such as "Docs/a.txt", is joined onto the root.
    /// </summary>
    public LocalPath FromTreePath(string path)
    {
        // EvriLix tree path is relative and uses '/' as separator
        if (string.IsNullOrEmpty(path) || path == "." || path == "/")
        {
            return GetRootPath();
        }
        return GetRootPath().Join(path);
    }

    public virtual LocalPath FromAncestors(Node[] ancestors)
    {
        // Names are joined with '\\', so ancestors A and B give root\A\B. A null or empty array
        // gives an empty string, which FromTreePath turns into the root.
        return FromTreePath(string.Join('\\', ancestors?.Select(x => x.Name) ?? []));
    }

    /// <summary>
    /// True when the relative path has no backslash. That covers the root itself (".") and a direct
    /// child such as "Locker1", but not root\Locker1\a.txt. It is also true for a relative path of
    /// "..", the root's direct parent.
    /// </summary>
    public bool IsInRoot(LocalPath path)
    {
        return !Path.GetRelativePath(
            GetRootPath().ToString(),
            path.ToString()
        ).Contains('\\');
    }

    public LocalPath GetLockerPathFromAbsoluteFilePath(LocalPath path)
    {
        // For root\Locker1\sub\a.txt the relative path is "Locker1\sub\a.txt". Its first segment
        // gives root\Locker1.
        var relativePath = Path.GetRelativePath(
            GetRootPath().ToString(),
            path.ToString()
        );
        return GetRootPath().Join(relativePath.Split('\\')[0]);
    }

    public string GetLockerNameFromAbsolutePath(LocalPath path)
    {
        // The root is handled first because its relative path ".", split on '\\', would otherwise
        // come back as the locker name.
        if (GetRootPath() == path)
        {
            return string.Empty;
        }
        var relativePath = Path.GetRelativePath(
            GetRootPath().ToString(),
            path.ToString()
        );
        return relativePath.Split('\\')[0];
    }

    /// <summary>
    /// Chooses the sync root location: under the user folder when the app drive is that folder's
    /// drive, otherwise under "&lt;drive&gt;\EvriLix Volumes\&lt;user name&gt;\EvriLix_&lt;id&gt;".
    /// </summary>
    public void InitSyncRootInfo(int userId)
    {
        // For userId 42 this folder name is "EvriLix_42".
        var userFolderName = $"EvriLix_{userId}";
        var userFolderPath = _environmentWrapper.GetUserFolder();
        var userFolderDrive = _driveRetriever.GetDriveFromPath(userFolderPath);
        var drive = _driveRetriever.GetAppDrive();
        // drive\$Recycle.Bin\<current user's SID string>, the per-user Recycle Bin folder on the
        // app drive.
        var trashBinPath =
            LocalPath.Parse(Path.Combine(drive, "$Recycle.Bin", WindowsIdentity.GetCurrent().User!.Value));

        // Runs before any handle is opened, so a non-NTFS drive fails with
        // UnsupportedFileSystemException and leaves nothing open.
        ValidateFileSystem(drive);

        // Read the Recycle Bin's file id before any directory is opened.
        var driveTrashBinFileId = TryGetTrashBinFileId(trashBinPath, drive);

        // When the app runs from the drive that holds the user folder, the root goes inside the
        // user folder and InSystemDrive is true.
        if (drive.Equals(userFolderDrive))
        {
            // Opened with read-attributes access and full sharing. The handle itself is kept in
            // SyncRootInfo, while the reference is held only long enough to read the journal id
            // below.
            var systemDriveHandle = _fileOperationWrapper.OpenHandle(
                drive,
                DesiredAccess.FileReadAttributes,
                FileShare.Read | FileShare.Write | FileShare.Delete
            );
            using var driveReference = systemDriveHandle.GetReference();

            // For example C:\Users\<user>\EvriLix_42.
            var root = LocalPath.Parse(Path.Combine(userFolderPath, userFolderName));
            var (directoryHandle, syncRootFileId) = TryOpenSyncRootDirectory(root);

            _syncRootInfo = new SyncRootInfo
            {
                InSystemDrive = true,
                SyncRoot = root,
                DriveHandle = systemDriveHandle!,
                DriveJournalId = _fileOperationWrapper.GetCurrentJournalId(driveReference),
                DirectoryHandle = directoryHandle,
                SyncRootFileId = syncRootFileId,
                DriveTrashBinFileId = driveTrashBinFileId,
                DriveTrashBinPath = trashBinPath,
            };
        }
        else
        {
            // For example D:\EvriLix Volumes\<user name>\EvriLix_42, using the user name from the
            // environment wrapper rather than the user folder.
            var root = LocalPath.Parse(Path.Combine(drive, SYNC_ROOT_DIRECTORY_NAME, _environmentWrapper.GetUserName(), userFolderName));

            var appDriveHandle = _fileOperationWrapper.OpenHandle(
                drive,
                DesiredAccess.FileReadAttributes,
                FileShare.Read | FileShare.Write | FileShare.Delete
            );
            using var driveReference = appDriveHandle.GetReference();

            // The directory handle and file id come back as null and default when the root folder
            // does not exist yet.
            var (directoryHandle, syncRootFileId) = TryOpenSyncRootDirectory(root);

            _syncRootInfo = new SyncRootInfo
            {
                InSystemDrive = false,
                SyncRoot = root,
                DriveHandle = appDriveHandle!,
                DriveJournalId = _fileOperationWrapper.GetCurrentJournalId(driveReference),
                DirectoryHandle = directoryHandle,
                SyncRootFileId = syncRootFileId,
                DriveTrashBinFileId = driveTrashBinFileId,
                DriveTrashBinPath = trashBinPath,
            };
        }

    }

    /// <summary>
    /// Called by the registrar after the sync root connects, and by EnsureDirectoryHandle when the
    /// stored handle is null or invalid.
    /// </summary>
    public void ResolveSyncRootFileId()
    {
        if (_syncRootInfo == null)
        {
            throw new InvalidOperationException("User is not set, can't resolve sync root file id");
        }

        // Replace the handle obtained during InitSyncRootInfo with a freshly opened one and refresh the file id.
        var oldDirectoryHandle = _syncRootInfo.DirectoryHandle;
        // The new handle is opened before the old one is disposed. If this open throws, the
        // previous handle is still in place.
        _syncRootInfo.DirectoryHandle = _fileOperationWrapper.OpenHandle(
            path: _syncRootInfo.SyncRoot,
            access: DesiredAccess.None,
            fileShare: FileShare.Read | FileShare.Write | FileShare.Delete
        );
        // The file id is read from the newly opened handle, so it matches the directory as it
        // exists now.
        _syncRootInfo.SyncRootFileId = _fileOperationWrapper.GetFileId(_syncRootInfo.DirectoryHandle);
        oldDirectoryHandle?.Dispose();
    }

    private void EnsureDirectoryHandle()
    {
        var directoryHandle = _syncRootInfo!.DirectoryHandle;
        // The property pattern fails for null as well as for an invalid handle, so both cases
        // reopen the directory.
        if (directoryHandle is { IsInvalid: false })
        {
            return;
        }

        ResolveSyncRootFileId();
    }

    // Initializes the sync root info, waiting out the brief rebuild the volume change journal
    // goes through while it is being deleted and created again.
    private async Task InitSyncRootInfoWaitingOutAJournalRebuild(int userId, CancellationToken ct)
    {
        // Tracing the retries: attempts 1 to 9 that fail with the journal-rebuild HRESULT log and
        // wait 2 seconds each. On attempt 10 the filter no longer matches, so the exception
        // reaches Handle. That makes at most 10 runs of InitSyncRootInfo and 9 waits.
        var attempt = 1;

        while (true)
        {
            // The wait itself is not given the token, so a cancellation that arrives during a wait
            // is noticed here on the next pass.
            ct.ThrowIfCancellationRequested();

            try
            {
                InitSyncRootInfo(userId);
                return;
            }
            catch (COMException ex) when (ex.HResult == JournalDeleteInProgress && attempt < JournalRebuildAttempts)
            {
                // Any other COMException, or this one on the last attempt, is not caught here and
                // goes straight to Handle's catch blocks.
                _logger.LogInformation(
                    "The volume change journal is being rebuilt; waiting {Delay} before attempt {Next} of {Total}",
                    JournalRebuildDelay, attempt + 1, JournalRebuildAttempts
                );

                await _retryDelay.Wait(JournalRebuildDelay).ConfigureAwait(false);
            }

            attempt++;
        }
    }

    // A drive whose Recycle Bin cannot be read is not worth failing over.
    private FileId TryGetTrashBinFileId(LocalPath trashBinPath, string drive)
    {
        try
        {
            // Only IO and access errors fall back to default. Any other exception propagates out
            // of InitSyncRootInfo.
            return _fileOperationWrapper.GetFileId(trashBinPath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogInformation(
                ex,
                "The Recycle Bin on drive {Drive} cannot be read, so a file sent to it will not be recognised as deleted",
                drive
            );
            return default;
        }
    }

    /// <summary>
    /// Returns the opened directory handle and the file id read from it.
    /// </summary>
    private (SafeHandle? DirectoryHandle, FileId SyncRootFileId) TryOpenSyncRootDirectory(LocalPath path)
    {
        // The directory may not exist yet; then there is no handle and no file id.
        if (!_fileOperationWrapper.DirectoryExists(path))
        {
            return (null, default);
        }

        var directoryHandle = _fileOperationWrapper.OpenHandle(
            path,
            access: DesiredAccess.None,
            fileShare: FileShare.Read | FileShare.Write | FileShare.Delete
        );

        // The caller stores this handle in SyncRootInfo, and ResolveSyncRootFileId later disposes
        // it when it is replaced.
        return (directoryHandle, _fileOperationWrapper.GetFileId(directoryHandle));
    }

    // The sync engine's copy of the contract takes and returns paths as strings.
    string Shared.Contracts.CloudFilter.ISyncRootPathProvider.GetRootPath() => GetRootPath().ToString();

    /// <summary>
    /// Each string argument is parsed with LocalPath.Parse, and each LocalPath result is converted
    /// back with ToString.
    /// </summary>
    string Shared.Contracts.CloudFilter.ISyncRootPathProvider.ToTreePath(string path) => ToTreePath(LocalPath.Parse(path));

    string Shared.Contracts.CloudFilter.ISyncRootPathProvider.FromTreePath(string path) => FromTreePath(path).ToString();

    string Shared.Contracts.CloudFilter.ISyncRootPathProvider.FromAncestors(Node[] ancestors) => FromAncestors(ancestors).ToString();

    bool Shared.Contracts.CloudFilter.ISyncRootPathProvider.IsInRoot(string path) => IsInRoot(LocalPath.Parse(path));

    string Shared.Contracts.CloudFilter.ISyncRootPathProvider.GetLockerPathFromAbsoluteFilePath(string path) =>
        GetLockerPathFromAbsoluteFilePath(LocalPath.Parse(path)).ToString();

    string Shared.Contracts.CloudFilter.ISyncRootPathProvider.GetLockerNameFromAbsolutePath(string path) =>
        GetLockerNameFromAbsolutePath(LocalPath.Parse(path));

    string Shared.Contracts.CloudFilter.ISyncRootPathProvider.GetTrashBinPath() => GetTrashBinPath().ToString();

    /// <summary>
    /// Catch order matters: the file-system, cancellation and journal-not-active cases must come
    /// before the general catch, or they would get the generic failure dialog instead.
    /// </summary>
    public async Task Handle(CurrentUserSetMessage notification, CancellationToken cancellationToken)
    {
        try
        {
            await InitSyncRootInfoWaitingOutAJournalRebuild(notification.NewUser.Id, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (UnsupportedFileSystemException ex)
        {
            // The error is logged, and ShowErrorAndQuit then names the drive and its file system
            // to the user.
            _exceptionHandler.HandleAsError(ex);
            _messageBoxWrapper.ShowErrorAndQuit(
                $"Drive {ex.Drive} uses {ex.FileSystem}, but EvriLix requires NTFS.\n\n" +
                "Please move EvriLix to an NTFS-formatted drive.",
                "EvriLix"
            );
        }
        catch (OperationCanceledException)
        {
            // _syncRootInfo keeps whatever it held before, because InitSyncRootInfo assigns it
            // only at its very end.
            _logger.LogInformation("Sync root setup was cancelled before the change journal came back");
        }
        catch (COMException ex) when (ex.HResult == unchecked((int)0x8007049B))
        {
            // The NTFS change journal is not active on the app drive.
            var drive = _driveRetriever.GetAppDrive();

            // The COMException is wrapped with the app drive so the reported error says which
            // drive lacks the journal.
            _exceptionHandler.HandleAsError(new JournalNotActiveException(drive, ex));
            _messageBoxWrapper.ShowErrorAndQuit(
                $"The NTFS change journal is not active on drive {drive}.\n\n" +
                "EvriLix requires it for file synchronization.\n\n" +
                "Please reinstall EvriLix and select this drive again " +
                "— the installer will offer to enable it automatically.",
                "EvriLix"
            );
        }
        catch (Exception ex)
        {
            // Every other failure, including a journal rebuild that outlasted all retries, is sent
            // as a bug report. The application is then closed through the mediator.
            var handlerOptions = new ExceptionHandlerOptions
            {
                DisplayMessage = "Unable to retrieve sync root path",
                Severity = ExceptionSeverity.High,
                SendBugReport = true,
                ShowCrashHandler = false,
                ShowNotification = false,
            };
            _exceptionHandler.Handle(ex, handlerOptions);
            _messageBoxWrapper.ShowSyncRootPathFailure();

            await _mediator.Publish(new CloseApplicationMessage(), cancellationToken);
        }
    }

    private void ValidateFileSystem(string drivePath)
    {
        var fileSystem = _driveRetriever.GetDriveFileSystem(drivePath);

        _logger.LogInformation("Drive {Drive} file system: {FileSystem}", drivePath, fileSystem);

        // The comparison ignores case, so "ntfs" passes while names such as "FAT32" or "exFAT"
        // throw.
        if (!string.Equals(fileSystem, "NTFS", StringComparison.OrdinalIgnoreCase))
        {
            throw new UnsupportedFileSystemException(drivePath, fileSystem);
        }
    }

    /// <summary>
    /// Per-user snapshot of the sync root. Most members are set once at creation; only the
    /// directory handle and its file id change afterwards.
    /// </summary>
    protected class SyncRootInfo
    {
        public required bool InSystemDrive { get; init; }
        public required LocalPath SyncRoot { get; init; }
        /// <summary>
        /// Owned here and used by OpenHandle and GetSyncRootDriveHandle to open files by id on this
        /// volume.
        /// </summary>
        public required SafeHandle DriveHandle { get; init; }
        public required ulong DriveJournalId { get; init; }

        // Mutable because ResolveSyncRootFileId replaces it with a freshly opened handle.
        public SafeHandle? DirectoryHandle { get; set; }

        // Refreshed together with DirectoryHandle.
        public required FileId SyncRootFileId { get; set; }

        public required FileId DriveTrashBinFileId { get; init; }
        public required LocalPath DriveTrashBinPath { get; init; }
    }
}
