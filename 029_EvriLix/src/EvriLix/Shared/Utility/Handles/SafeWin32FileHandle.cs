using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using EvriLix.Shared.Data;
using Windows.Win32.Storage.FileSystem;

namespace EvriLix.Shared.Utility.Handles;

/// <summary>
/// A Win32 file or directory handle opened by path (CreateFile) or by file id relative to a volume
/// handle (OpenFileById). A failed open throws the exception that the Win32 error maps to
/// (FileNotFoundException, UnauthorizedAccessException, IOException with the error's HResult), unless
/// throwOnError is false, which leaves the handle invalid with the error in ErrorCode. The OS handle is owned by a
/// SafeFileHandle that the explicit conversion hands out: disposing this handle closes it, and so does disposing the
/// SafeFileHandle that a caller keeps instead.
/// </summary>
public sealed class SafeWin32FileHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    private const uint FILE_FLAG_OVERLAPPED = 0x40000000;
    private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
    private const uint FILE_FLAG_OPEN_REPARSE_POINT = 0x00200000;
    private const uint OPEN_EXISTING = 3;

    /// <summary>
    /// True when the handle was opened for overlapped (asynchronous) I/O.
    /// </summary>
    public bool IsAsync { get; }

    /// <summary>
    /// The Win32 error of a failed open; 0 when the open succeeded.
    /// </summary>
    public int ErrorCode { get; private set; }

    private SafeFileHandle _fileHandle;

    /// <summary>
    /// Opens an existing file or directory by path. The defaults (read and write access, no sharing)
    /// are what converting a file to a placeholder and reverting it need.
    /// </summary>
    public SafeWin32FileHandle(
        string path,
        DesiredAccess access = DesiredAccess.GenericRead | DesiredAccess.GenericWrite,
        FileShare fileShare = FileShare.None,
        bool overlapped = false,
        bool backupSemantics = true)
        : base(false)
    {
        IsAsync = overlapped;
        var flags = (overlapped ? FILE_FLAG_OVERLAPPED : 0) | (backupSemantics ? FILE_FLAG_BACKUP_SEMANTICS : 0);
        Take(CreateFileW(path, (uint)access, (uint)fileShare, 0, OPEN_EXISTING, flags, 0), true);
    }

    public SafeWin32FileHandle(
        LocalPath path,
        DesiredAccess access = DesiredAccess.GenericRead | DesiredAccess.GenericWrite,
        FileShare fileShare = FileShare.None,
        bool overlapped = false,
        bool backupSemantics = true)
        : this(path.ForWin32(), access, fileShare, overlapped, backupSemantics)
    {
    }

    /// <summary>
    /// Opens the file or directory with the given id on the volume that driveHandle is open on.
    /// </summary>
    public unsafe SafeWin32FileHandle(
        SafeHandle driveHandle,
        long fileId,
        DesiredAccess access,
        FileShare fileShare,
        bool backupSemantics = true,
        bool isAsync = false,
        bool throwOnError = true,
        bool openReparsePoint = false)
        : base(false)
    {
        IsAsync = isAsync;
        var descriptor = new FILE_ID_DESCRIPTOR { dwSize = (uint)sizeof(FILE_ID_DESCRIPTOR), Type = FILE_ID_TYPE.FileIdType };
        descriptor.Anonymous.FileId = fileId;
        var flags = (isAsync ? FILE_FLAG_OVERLAPPED : 0)
                    | (backupSemantics ? FILE_FLAG_BACKUP_SEMANTICS : 0)
                    | (openReparsePoint ? FILE_FLAG_OPEN_REPARSE_POINT : 0);
        Take(OpenFileById(driveHandle, &descriptor, (uint)access, (uint)fileShare, 0, flags), throwOnError);
    }

    /// <summary>
    /// The SafeFileHandle that owns the OS handle, for APIs and callers that take one.
    /// </summary>
    public static explicit operator SafeFileHandle(SafeWin32FileHandle handle)
    {
        return handle._fileHandle;
    }

    protected override void Dispose(bool disposing)
    {
        // Finalizing leaves the SafeFileHandle alone: a caller may still use it, and it has its own finalizer.
        if (disposing)
        {
            _fileHandle?.Dispose();
        }

        base.Dispose(disposing);
    }

    protected override bool ReleaseHandle()
    {
        return true;
    }

    private void Take(SafeFileHandle fileHandle, bool throwOnError)
    {
        var error = Marshal.GetLastPInvokeError();
        _fileHandle = fileHandle;
        SetHandle(fileHandle.DangerousGetHandle());
        if (!fileHandle.IsInvalid)
        {
            return;
        }

        ErrorCode = error;
        if (throwOnError)
        {
            throw Marshal.GetExceptionForHR(unchecked((int)0x80070000) | (error & 0xFFFF)) ?? new Win32Exception(error);
        }
    }

    [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern SafeFileHandle CreateFileW(string lpFileName, uint dwDesiredAccess, uint dwShareMode, nint lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, nint hTemplateFile);

    [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
    private static extern unsafe SafeFileHandle OpenFileById(SafeHandle hVolumeHint, FILE_ID_DESCRIPTOR* lpFileId, uint dwDesiredAccess, uint dwShareMode, nint lpSecurityAttributes, uint dwFlagsAndAttributes);
}
