/*
 * Lists one directory's entries by calling NtQueryDirectoryFile into a fixed native buffer,
 * exposing each entry as a ref struct view into that buffer with no managed object per file. The
 * enumerable only builds the enumerator. It works either from a volume handle plus a directory
 * file ID, which opens a directory handle it later closes, or from an already open directory
 * handle, which it leaves open. The enumerator skips "." and "..", and once the directory is
 * finished or disposed it releases what it owns.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;
using EvriLix.Shared.Utility.Handles;

namespace EvriLix.Shared.Services.IO.Enumeration;

/// <summary>
/// Provides a enumerator for slim file entries from simple native calls.
/// </summary>
public readonly ref struct SlimFileSystemEnumerable
{
    private readonly SlimFileSystemEnumerator _enumerator;

    public SlimFileSystemEnumerable(SafeHandle driveHandle, FileId directoryFileId)
    {
        // The reference only needs to live while the enumerator opens its own directory handle, so
        // releasing it when the constructor ends is enough.
        using var driveReference = driveHandle.GetReference();
        _enumerator = new SlimFileSystemEnumerator(driveReference, directoryFileId);
    }

    public SlimFileSystemEnumerable(SafeHandleReference driveHandle, FileId directoryFileId)
    {
        _enumerator = new SlimFileSystemEnumerator(driveHandle, directoryFileId);
    }

    public SlimFileSystemEnumerable(SafeHandleReference directoryHandle)
    {
        _enumerator = new SlimFileSystemEnumerator(directoryHandle);
    }

    /// <summary>
    /// Returns the enumerator.
    /// </summary>
    public SlimFileSystemEnumerator GetEnumerator() => _enumerator;
}

public ref partial struct SlimFileSystemEnumerator
{
    private const int BUFFER_SIZE = 8192;

    /// <summary>
    /// Points at the current record inside _buffer and is meaningful only while that batch is in
    /// the buffer.
    /// </summary>
    private unsafe global::Windows.Win32.Storage.FileSystem.FILE_ID_EXTD_DIR_INFO* _entry;
    private FileSystemEntryRef _current;
    private nint _buffer;
    private nint _directoryHandle;
    private bool _lastEntryFound;
    /// <summary>
    /// True only when the handle came from CreateDirectoryHandle. A handle passed in by the caller
    /// is never closed here.
    /// </summary>
    private bool _ownsHandle;

    internal unsafe SlimFileSystemEnumerator(SafeHandleReference driveHandle, FileId directoryFileId)
    {
        _directoryHandle = CreateDirectoryHandle(driveHandle, directoryFileId);
        Init(ownsHandle: true);
    }

    internal unsafe SlimFileSystemEnumerator(SafeHandleReference directoryHandle)
    {
        _directoryHandle = (nint)directoryHandle;
        Init(ownsHandle: false);
    }

    // Shared init path for both constructors.
    private void Init(bool ownsHandle)
    {
        // Mark as exhausted up front if there's nothing to enumerate.
        if (_directoryHandle == IntPtr.Zero)
        {
            // A zero handle is what CreateDirectoryHandle returns for expected open failures such
            // as not found or access denied, so such directories enumerate as empty. The buffer is
            // still allocated, and Dispose frees it in the same way.
            _lastEntryFound = true;
        }

        _ownsHandle = ownsHandle;

        try
        {
            _buffer = Marshal.AllocHGlobal(BUFFER_SIZE);
        }
        catch
        {
            // Release the handle too, or it leaks on allocation failure.
            CloseDirectoryHandle();
            throw;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private unsafe bool GetData()
    {
        global::Windows.Win32.System.IO.IO_STATUS_BLOCK ioStatus;
        var status = global::Windows.Wdk.PInvoke.NtQueryDirectoryFile(
            new(_directoryHandle),
            global::Windows.Win32.Foundation.HANDLE.Null,
            default,
            null,
            &ioStatus,
            _buffer.ToPointer(),
            BUFFER_SIZE,
            global::Windows.Wdk.Storage.FileSystem.FILE_INFORMATION_CLASS.FileIdExtdDirectoryInformation,
            false,
            null,
            false);

        // Success with zero bytes written, or any of the listed end and missing-name statuses,
        // closes the handle and ends enumeration instead of raising.
        switch ((uint)status)
        {
            case 0x00000000 when ioStatus.Information == 0: // STATUS_SUCCESS without data
            case 0x80000006: // STATUS_NO_MORE_FILES
            case 0xC000000F: // STATUS_NO_SUCH_FILE
            case 0xC0000033: // STATUS_OBJECT_NAME_INVALID
                DirectoryFinished();
                return false;

            case 0x00000000: // STATUS_SUCCESS
                {
                    return true;
                }
            default:
                uint win32Error = global::Windows.Win32.PInvoke.RtlNtStatusToDosError(status);
                // If a status maps to access denied but is neither STATUS_ACCESS_DENIED itself nor
                // the other excluded code, the directory ends quietly. Every other failure throws
                // a Win32Exception carrying the mapped code.
                switch (win32Error)
                {
                    // Additional error handling. Status code doesn't seem to be accurate even if it should be.
                    case uint error when global::EvriLix.Shared.Extensions.NativeExceptions.IsWin32Error(error, global::Windows.Win32.Foundation.WIN32_ERROR.ERROR_ACCESS_DENIED) && status != global::Windows.Win32.Foundation.NTSTATUS.STATUS_ACCESS_DENIED && (uint)status != 0xC000026E:
                        DirectoryFinished();
                        return false;
                    default:
                        throw new System.ComponentModel.Win32Exception((int)win32Error);
                }
        }
    }

    private unsafe nint CreateDirectoryHandle(
        SafeHandleReference driveHandle,
        FileId fileId)
    {
        global::Windows.Win32.Storage.FileSystem.FILE_ID_DESCRIPTOR openInfo = default;
        openInfo.Type = global::Windows.Win32.Storage.FileSystem.FILE_ID_TYPE.FileIdType;
        openInfo.Anonymous.FileId = (long)fileId;
        // The descriptor carries its own size, taken from the marshalled structure layout.
        openInfo.dwSize = (uint)Marshal.SizeOf<global::Windows.Win32.Storage.FileSystem.FILE_ID_DESCRIPTOR>();

        var access = (uint)global::Windows.Win32.Storage.FileSystem.FILE_ACCESS_RIGHTS.FILE_LIST_DIRECTORY;
        var share = global::Windows.Win32.Storage.FileSystem.FILE_SHARE_MODE.FILE_SHARE_DELETE |
                global::Windows.Win32.Storage.FileSystem.FILE_SHARE_MODE.FILE_SHARE_READ |
                global::Windows.Win32.Storage.FileSystem.FILE_SHARE_MODE.FILE_SHARE_WRITE;

        // Opens the directory by file ID relative to the volume handle. FILE_FLAG_BACKUP_SEMANTICS
        // is what allows a directory to be opened, and all three share modes leave other opens of
        // the directory unhindered.
        nint result = (nint)global::Windows.Win32.PInvoke.OpenFileById(
            new global::Windows.Win32.Foundation.HANDLE((nint)driveHandle),
            &openInfo,
            access,
            share,
            null,
            global::Windows.Win32.Storage.FileSystem.FILE_FLAGS_AND_ATTRIBUTES.FILE_FLAG_BACKUP_SEMANTICS);

        // Both zero and -1 count as failure. The five listed errors return zero so the enumeration
        // comes out empty, while any other error throws.
        if (result == IntPtr.Zero || result == -1)
        {
            var error = (global::Windows.Win32.Foundation.WIN32_ERROR)((ushort)Marshal.GetLastPInvokeError());
            switch (error)
            {
                case global::Windows.Win32.Foundation.WIN32_ERROR.ERROR_FILE_NOT_FOUND:
                case global::Windows.Win32.Foundation.WIN32_ERROR.ERROR_PATH_NOT_FOUND:
                case global::Windows.Win32.Foundation.WIN32_ERROR.ERROR_ACCESS_DENIED:
                case global::Windows.Win32.Foundation.WIN32_ERROR.ERROR_INVALID_PARAMETER:
                case global::Windows.Win32.Foundation.WIN32_ERROR.ERROR_DIRECTORY:
                    return IntPtr.Zero;
                default:
                    throw new System.ComponentModel.Win32Exception((int)error);
            }
        }
        return result;
    }

    private void CloseDirectoryHandle()
    {
        if (_directoryHandle != IntPtr.Zero)
        {
            if (_ownsHandle)
                global::Windows.Win32.PInvoke.CloseHandle(new global::Windows.Win32.Foundation.HANDLE(_directoryHandle));
            // Zeroing the field makes repeated calls from DirectoryFinished and Dispose harmless.
            _directoryHandle = IntPtr.Zero;
        }
    }

    /// <inheritdoc />
    public unsafe bool MoveNext()
    {
        if (_lastEntryFound)
        {
            return false;
        }

        Span<char> fileName;
        do
        {
            FindNextEntry();
            if (_lastEntryFound)
            {
                return false;
            }

            // FileNameLength is in bytes, so a 10-byte name gives a 5-character span that points
            // straight into the buffer.
            fileName = (*_entry).FileName.AsSpan((int)(*_entry).FileNameLength / sizeof(char));
            if (fileName.Length == 1 && fileName[0] == '.')
            {
                continue;
            }
            if (fileName.Length == 2 && fileName[0] == '.' && fileName[1] == '.')
            {
                continue;
            }
            break;
        }
        while (true);

        // Setup current entry
        _current = new FileSystemEntryRef(fileName,
            ref Unsafe.As<uint, global::EvriLix.Shared.Data.FileAttributesEx>(ref (*_entry).FileAttributes),
            ref (*_entry).EndOfFile,
            (*_entry).FileId.Identifier.AsReadOnlySpan(),
            ref (*_entry).ReparsePointTag);
        // _current holds references into the native buffer, so its data is only valid until the
        // buffer is refilled or freed by Dispose.
        return true;
    }

    private void InternalDispose()
    {
        _lastEntryFound = true;
        CloseDirectoryHandle();

        if (_buffer != 0)
        {
            Marshal.FreeHGlobal(_buffer);
        }

        // Zeroing the pointer keeps a second Dispose from freeing the buffer twice.
        _buffer = 0;
    }

    private unsafe void DirectoryFinished()
    {
        // Clear references.
        _entry = default;
        CloseDirectoryHandle();
        _lastEntryFound = true;
    }

    /// <inheritdoc />
    public void Reset()
    {
        // The handle is closed once the directory is exhausted, so the sequence cannot start over.
        throw new NotSupportedException();
    }

    /// <summary>
    /// Closes any open handles.
    /// </summary>
    public void Dispose() => InternalDispose();
}
