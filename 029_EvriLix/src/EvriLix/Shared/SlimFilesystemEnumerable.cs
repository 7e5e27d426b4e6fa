using System.Buffers;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using EvriLix.Shared.Data;
using Windows.Win32.Foundation;
using Windows.Win32.Storage.FileSystem;
using Windows.Win32.System.IO;
using static Windows.Win32.PInvoke;
using static Windows.Wdk.PInvoke;

namespace EvriLix.Shared;

/// <summary>
/// Shallow enumerable using a <see cref="SafeHandle"/>.
/// </summary>
public readonly ref struct SlimFileSystemEnumerable
{
    private readonly SlimFileSystemEnumerator _enumerator;

    /// <summary>
    /// Creates a new <see cref="SlimFileSystemEnumerable"/>
    /// </summary>
    /// <param name="driveHandle">Handle to a drive</param>
    /// <param name="directoryFileId">File id of the directory to enumerate</param>
    /// <exception cref="FileNotFoundException"></exception>
    /// <exception cref="IOException"></exception>
    /// <exception cref="Win32Exception"></exception>
    /// <exception cref="ObjectDisposedException"></exception>
    public SlimFileSystemEnumerable(SafeHandle driveHandle, FileId directoryFileId)
    {
        // The reference only has to live through the constructor, because the enumerator opens its
        // own directory handle by file ID and keeps no link to the drive handle afterwards.
        using var reference = driveHandle.GetReference();
        _enumerator = new(reference, directoryFileId);
    }

    /// <summary>
    /// Creates a new <see cref="SlimFileSystemEnumerable"/>
    /// </summary>
    /// <param name="driveHandle">Handle to a drive</param>
    /// <param name="directoryFileId">File id of the directory to enumerate</param>
    public SlimFileSystemEnumerable(SafeHandleReference driveHandle, FileId directoryFileId)
    {
        _enumerator = new(driveHandle, directoryFileId);
    }

    /// <summary>
    /// Creates a new <see cref="SlimFileSystemEnumerable"/>
    /// </summary>
    /// <param name="directoryHandle">Handle to a drive or a directory</param>
    /// <exception cref="IOException"></exception>
    /// <exception cref="Win32Exception"></exception>
    /// <exception cref="ObjectDisposedException"></exception>
    public SlimFileSystemEnumerable(SafeHandleReference directoryHandle)
    {
        _enumerator = new(directoryHandle);
    }

    /// <summary>
    /// Gets the <see cref="SlimFileSystemEnumerator"/>
    /// </summary>
    /// <returns>The enumerator of the current instance</returns>
    public SlimFileSystemEnumerator GetEnumerator() => _enumerator;

    /// <summary>
    /// Copies the entries out of the native buffer, so they outlive the enumeration and its handle.
    /// </summary>
    public List<FileSystemEntry> ToList()
    {
        var entries = new List<FileSystemEntry>();
        foreach (var entry in this)
        {
            entries.Add(new FileSystemEntry { Name = entry.Name.ToString(), Attributes = entry.Attributes, Length = entry.Length, FileId = (FileId)entry.FileId, ReparsePointTag = entry.ReparsePointTag });
        }

        return entries;
    }
}

/// <summary>
/// Shallow enumerator using a <see cref="SafeHandle"/>.
/// </summary>
public unsafe ref partial struct SlimFileSystemEnumerator
{
    private const int BUFFER_SIZE = 8192;

    private FILE_ID_EXTD_DIR_INFO* _entry;
    private FileSystemEntryRef _current;
    private nint _buffer;
    private nint _directoryHandle;
    private bool _lastEntryFound;
    private bool _ownsHandle;

    /// <summary>
    /// Creates a new <see cref="SlimFileSystemEnumerator"/>
    /// </summary>
    /// <param name="driveHandle">Handle to a drive</param>
    /// <param name="directoryFileId">File id of the directory to enumerate</param>
    /// <exception cref="IOException"></exception>
    /// <exception cref="Win32Exception"></exception>
    /// <exception cref="ObjectDisposedException"></exception>
    internal SlimFileSystemEnumerator(SafeHandleReference driveHandle, FileId directoryFileId)
    {
        // If the directory cannot be opened for a known reason, such as not found or access
        // denied, this yields zero and the enumerator acts as an empty directory instead of
        // throwing.
        _directoryHandle = CreateDirectoryHandle(driveHandle, directoryFileId);
        Init(ownsHandle: true);
    }

    internal SlimFileSystemEnumerator(SafeHandleReference directoryHandle)
    {
        // The caller keeps ownership of this handle, so Init records ownsHandle false and
        // disposing never closes it.
        _directoryHandle = (nint)directoryHandle;
        Init(ownsHandle: false);
    }

    private void Init(bool ownsHandle)
    {
        // A zero handle marks the enumeration as finished up front, so MoveNext returns false
        // without ever calling into the native API.
        if (_directoryHandle == default)
        {
            _lastEntryFound = true;
        }

        _ownsHandle = ownsHandle;

        try
        {
            // If allocation fails, the directory handle opened in the constructor would otherwise
            // leak, since a ref struct whose constructor throws is never disposed.
            _buffer = Marshal.AllocHGlobal(BUFFER_SIZE);
        }
        catch
        {
            CloseDirectoryHandle();
            throw;
        }
    }

    /// <summary>
    /// Gets data about the file
    /// </summary>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool GetData()
    {
        IO_STATUS_BLOCK ioStatusBlock;
        // Each call fills the 8 KB buffer with as many entries as fit and continues from where the
        // previous call on the same handle stopped.
        var status = NtQueryDirectoryFile(
            new(_directoryHandle),
            default,
            null,
            null,
            &ioStatusBlock,
            (void*)_buffer,
            BUFFER_SIZE,
            Windows.Wdk.Storage.FileSystem.FILE_INFORMATION_CLASS.FileIdExtdDirectoryInformation,
            false,
            null,
            false
        );

        switch ((uint)status)
        {
            case StatusOptions.STATUS_NO_MORE_FILES:
                DirectoryFinished();
                return false;
            case StatusOptions.STATUS_SUCCESS:
            {
                //if written bytes is 0, it means that the operation finished gettting all of the data
                if (ioStatusBlock.Information == default)
                {
                    DirectoryFinished();
                    return false;
                }
                return true;
            }
            // A directory deleted or renamed while it is being listed ends the listing quietly
            // instead of surfacing an exception.
            case StatusOptions.STATUS_FILE_NOT_FOUND:
            case StatusOptions.STATUS_OBJECT_NAME_INVALID:
            {
                DirectoryFinished();
                return false;
            }
            default:
            {
                var intStatus = RtlNtStatusToDosError(status);

                // handle specific nt errors
                if (
                    intStatus.IsWin32Error(WIN32_ERROR.ERROR_ACCESS_DENIED) &&
                    status != NTSTATUS.STATUS_ACCESS_DENIED &&
                    (uint)status != StatusOptions.STATUS_VOLUME_DISMOUNTED
                )
                {
                    DirectoryFinished();
                    return false;
                }

                throw new Win32Exception((int)intStatus);
            }
        }
    }

    /// <summary>
    /// Retrieve a safehandle to a directory with a fileId
    /// </summary>
    /// <param name="driveHandle">Reference of drive handle to use as the root</param>
    /// <param name="fileId">File id to lookup for</param>
    /// <returns>The directory handle</returns>
    private nint CreateDirectoryHandle(SafeHandleReference driveHandle, FileId fileId)
    {
        FILE_ID_DESCRIPTOR fileIdDescriptor = new()
        {
            Type = FILE_ID_TYPE.FileIdType,
            Anonymous = new()
            {
                FileId = (long)fileId,
            },
            dwSize = (uint)Marshal.SizeOf<FILE_ID_DESCRIPTOR>(),
        };

        const FILE_FLAGS_AND_ATTRIBUTES OPTIONS =
            FILE_FLAGS_AND_ATTRIBUTES.FILE_FLAG_BACKUP_SEMANTICS;
        const FILE_SHARE_MODE SHARE_OPTIONS =
            FILE_SHARE_MODE.FILE_SHARE_DELETE |
            FILE_SHARE_MODE.FILE_SHARE_READ |
            FILE_SHARE_MODE.FILE_SHARE_WRITE;

        // FILE_FLAG_BACKUP_SEMANTICS is required for opening a directory, and the full share mode
        // keeps other processes able to rename, delete or write inside it.
        var handle = (nint)OpenFileById(
            new((nint)driveHandle),
            &fileIdDescriptor,
            (uint)FileAccess.Read,
            SHARE_OPTIONS,
            null,
            OPTIONS
        );

        if (handle == default || handle == -1)
        {
            // Only the low 16 bits are kept, which turns an HRESULT-style value back into the
            // plain Win32 code the switch compares against.
            var error = (WIN32_ERROR)(0xFFFF & Marshal.GetLastPInvokeError());
            switch (error)
            {
                case WIN32_ERROR.ERROR_FILE_NOT_FOUND:
                case WIN32_ERROR.ERROR_PATH_NOT_FOUND:
                case WIN32_ERROR.ERROR_ACCESS_DENIED:
                case WIN32_ERROR.ERROR_INVALID_PARAMETER:
                case WIN32_ERROR.ERROR_DIRECTORY:
                    return default;
            }

            throw new Win32Exception((int)error);
        }

        return handle;
    }

    /// <summary>
    /// Closes the <see cref="_directoryHandle"/>
    /// </summary>
    private void CloseDirectoryHandle()
    {
        if (_directoryHandle != default)
        {
            if (_ownsHandle)
            {
                CloseHandle(new(_directoryHandle));
            }
            // The field is cleared even when the handle is not owned, so a second call from
            // DirectoryFinished and then Dispose never closes it twice.
            _directoryHandle = default;
        }
    }

    /// <summary>
    /// Moves <see cref="_entry"/> to the next entry in the buffer; after the buffer's last entry it
    /// refills the buffer from the directory, and GetData marks the end when nothing is left.
    /// </summary>
    private void FindNextEntry()
    {
        if (_entry != null && _entry->NextEntryOffset != 0)
        {
            _entry = (FILE_ID_EXTD_DIR_INFO*)((byte*)_entry + _entry->NextEntryOffset);
            return;
        }

        _entry = GetData() ? (FILE_ID_EXTD_DIR_INFO*)_buffer : null;
    }

    /// <summary>
    /// Moves to the next entry
    /// </summary>
    /// <returns></returns>
    public FileSystemEntryRef Current => _current;

    public unsafe bool MoveNext()
    {
        if (_lastEntryFound)
        {
            return false;
        }

        scoped Span<char> fileName;
        while (true)
        {
            FindNextEntry();

            if (_lastEntryFound)
            {
                return false;
            }

            //skip `.` and `..` directories
            fileName = _entry->FileName.AsSpan((int)_entry->FileNameLength / sizeof(char));
            if (fileName is ['.'] ||
                (fileName is ['.', '.']))
            {
                continue;
            }

            break;
        }

        // The entry refers straight into the native buffer, so it stays valid only until the next
        // MoveNext or Dispose.
        _current = new FileSystemEntryRef(
            fileName,
            ref Unsafe.As<uint, FileAttributesEx>(ref _entry->FileAttributes),
            ref _entry->EndOfFile,
            _entry->FileId.Identifier.AsReadOnlySpan(),
            ref _entry->ReparsePointTag);
        return true;
    }

    /// <summary>
    /// Internally disposes the enumerator, cleaning up all of the resoures
    /// </summary>
    private void InternalDispose()
    {
        // Setting this before freeing the buffer means a later MoveNext returns false and never
        // touches freed memory.
        _lastEntryFound = true;
        CloseDirectoryHandle();

        if (_buffer != default)
        {
            Marshal.FreeHGlobal(_buffer);
        }

        _buffer = default;
    }

    /// <summary>
    /// Called internally to dispose of the reoures of the enumerator after reaching the logical end
    /// </summary>
    private void DirectoryFinished()
    {
        // The buffer is kept here and is only freed by Dispose.
        _entry = default;
        CloseDirectoryHandle();
        _lastEntryFound = true;
    }

    /// <summary>
    /// Not supported
    /// </summary>
    /// <exception cref="NotSupportedException"></exception>
    public void Reset()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Disposes the <see cref="SlimFileSystemEnumerator"/>
    /// </summary>
    public void Dispose()
    {
        InternalDispose();
    }
}
