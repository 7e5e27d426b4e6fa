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
/// throwOnError is false, which leaves the handle invalid.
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
    /// Opens an existing file or directory by path. The defaults (read and write access, no sharing)
    /// are what converting a file to a placeholder and reverting it need.
    /// </summary>
    public SafeWin32FileHandle(
        string path,
        DesiredAccess access = DesiredAccess.GenericRead | DesiredAccess.GenericWrite,
        FileShare fileShare = FileShare.None,
        bool overlapped = false,
        bool backupSemantics = true)
        : base(true)
    {
        IsAsync = overlapped;
        var flags = (overlapped ? FILE_FLAG_OVERLAPPED : 0) | (backupSemantics ? FILE_FLAG_BACKUP_SEMANTICS : 0);
        SetHandle(CreateFileW(path, (uint)access, (uint)fileShare, 0, OPEN_EXISTING, flags, 0));
        ThrowIfInvalid(true);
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
        : base(true)
    {
        IsAsync = isAsync;
        var descriptor = new FILE_ID_DESCRIPTOR { dwSize = (uint)sizeof(FILE_ID_DESCRIPTOR), Type = FILE_ID_TYPE.FileIdType };
        descriptor.Anonymous.FileId = fileId;
        var flags = (isAsync ? FILE_FLAG_OVERLAPPED : 0)
                    | (backupSemantics ? FILE_FLAG_BACKUP_SEMANTICS : 0)
                    | (openReparsePoint ? FILE_FLAG_OPEN_REPARSE_POINT : 0);
        SetHandle(OpenFileById(driveHandle, &descriptor, (uint)access, (uint)fileShare, 0, flags));
        ThrowIfInvalid(throwOnError);
    }

    /// <summary>
    /// A view of the same handle for APIs that take a SafeFileHandle; it does not own the handle.
    /// </summary>
    public static explicit operator SafeFileHandle(SafeWin32FileHandle handle)
    {
        return new SafeFileHandle(handle.DangerousGetHandle(), ownsHandle: false);
    }

    protected override bool ReleaseHandle()
    {
        return CloseHandle(handle);
    }

    private void ThrowIfInvalid(bool throwOnError)
    {
        if (IsInvalid && throwOnError)
        {
            var error = Marshal.GetLastPInvokeError();
            throw Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error()) ?? new Win32Exception(error);
        }
    }

    [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern nint CreateFileW(string lpFileName, uint dwDesiredAccess, uint dwShareMode, nint lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, nint hTemplateFile);

    [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
    private static extern unsafe nint OpenFileById(SafeHandle hVolumeHint, FILE_ID_DESCRIPTOR* lpFileId, uint dwDesiredAccess, uint dwShareMode, nint lpSecurityAttributes, uint dwFlagsAndAttributes);

    [DllImport("KERNEL32.dll", ExactSpelling = true)]
    private static extern bool CloseHandle(nint hObject);
}
