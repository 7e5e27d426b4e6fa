/*
 * Wraps file system work for both paths and open handles: attribute and existence checks, opening
 * streams and Win32 handles, byte-range locks, SHA1 hashes, sizes and file ids, moves and deletes
 * that raise shell change notifications, timestamp reads with fallbacks, and USN journal queries.
 * Handle overloads that check their argument accept only a SafeFileHandle. Several of them wrap
 * the caller's handle in a non-owning SafeFileHandle, so disposing the stream they build leaves
 * the caller's handle open. The logger records timestamp fallbacks, missing paths and USN lookup
 * errors.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Core.Attributes;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Helpers;
using EvriLix.Shared.Models;
using EvriLix.Shared.Services.IO;
using EvriLix.Shared.Utility.Handles;
using R3;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Storage.FileSystem;
using Windows.Win32.System.Ioctl;
using Windows.Win32.UI.Shell;
using FileAttributesEx = EvriLix.Shared.Data.FileAttributesEx;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace EvriLix.Shared.Services.Wrappers.IO;

[ExcludeFromCodeCoverage]
[ExcludeFromCallstackInBugsnag]
public partial class FileOperationWrapper : IFileOperationWrapper
{
    private readonly ILogger<FileOperationWrapper> _logger;

    public FileOperationWrapper(ILogger<FileOperationWrapper> logger)
    {
        _logger = logger;
    }

    public FileAttributesEx GetAttributes(string path) => File.GetAttributes(path);

    public FileAttributesEx GetAttributes(SafeHandle handle)
    {
        if (handle is not SafeFileHandle fileHandle)
            throw new ArgumentException("Provided handle is not file handle");

        return File.GetAttributes(fileHandle);
    }

    public bool FileExists(string path) => File.Exists(path);

    public bool DirectoryExists(string path) => Directory.Exists(path);

    /// <summary>
    /// Unlike FileExists or DirectoryExists, this asks FindFirstFile whether anything at all
    /// matches the path. An invalid handle means there is no match, and the using closes a valid
    /// handle right away.
    /// </summary>
    public bool ValidItemExists(string path)
    {
        using FindCloseSafeHandle handle = PInvoke.FindFirstFile(path, out _);
        return !handle.IsInvalid;
    }

    public Stream OpenReadShared(string path)
    {
        return File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
    }

    public Stream OpenReadShared(SafeHandle handle)
    {
        if (handle is not SafeFileHandle fileHandle)
            throw new ArgumentException("Provided handle is not file handle");

        var stream = new FileStream(new SafeFileHandle(fileHandle.DangerousGetHandle(), false),
            FileAccess.Read);

        // Reading starts at offset zero, whatever position earlier use of the handle left behind.
        stream.Seek(0, SeekOrigin.Begin);

        return stream;
    }

    public SafeHandle OpenReadHandle(string path, FileShare fileShare)
    {
        return new SafeWin32FileHandle(
            path,
            DesiredAccess.GenericRead,
            fileShare,
            false,
            true);
    }

    /// <summary>
    /// The default access of 0 opens the handle without read or write rights. The default sharing
    /// lets others read, write, rename or delete the item while the handle is open.
    /// </summary>
    public SafeHandle OpenHandle(
        string path,
        DesiredAccess access = 0,
        FileShare fileShare = FileShare.Read | FileShare.Write | FileShare.Delete,
        bool isAsync = false)
    {
        return new SafeWin32FileHandle(
            path,
            access,
            fileShare,
            isAsync,
            true);
    }

    /// <summary>
    /// Opens an item by its file id relative to an already open drive handle instead of by path;
    /// the FileId is passed on as a long.
    /// </summary>
    public SafeHandle OpenHandle(
        SafeHandle driveHandle,
        FileId fileId,
        DesiredAccess access = 0,
        FileShare fileShare = FileShare.Read | FileShare.Write | FileShare.Delete,
        bool isAsync = false)
    {
        return new SafeWin32FileHandle(
            driveHandle,
            (long)fileId,
            access,
            fileShare,
            isAsync,
            false,
            true,
            false);
    }

    public IDisposable LockExclusive(SafeHandle handle)
    {
        if (handle is not SafeFileHandle fileHandle)
            throw new ArgumentException("Provided handle is not file handle");

        // This stream takes the caller's handle directly, so disposing the returned object
        // disposes the stream and, with it, that handle.
        var newStream = new FileStream(fileHandle, FileAccess.Read);

        return new CompositeDisposable(
            LockExclusive(newStream),
            newStream);
    }

    public IDisposable LockExclusive(SafeHandle handle, bool keepOpen)
    {
        if (handle is not SafeFileHandle fileHandle)
            throw new ArgumentException("Provided handle is not file handle");

        // With keepOpen, the stream gets a non-owning copy and the caller's handle survives
        // disposal; without it, the stream owns and closes the handle.
        var newStream = new FileStream(
            keepOpen ? new SafeFileHandle(fileHandle.DangerousGetHandle(), false) : fileHandle,
            FileAccess.Read);

        return new CompositeDisposable(
            LockExclusive(newStream, keepOpen),
            newStream);
    }

    public IDisposable LockExclusive(Stream stream, bool keepOpen = false)
    {
        // Locking needs a FileStream, so any other stream gets a do-nothing disposable and no
        // lock.
        if (stream is not FileStream fs)
            return Disposable.Empty;

        // An empty file is still locked over one byte: length 0 locks offset 0 with length 1,
        // while length 500 locks offset 0 with length 500.
        fs.Lock(0, fs.Length > 0 ? fs.Length : 1);
        return Disposable.Create(() =>
        {
            try
            {
                // Unlocking is skipped once the handle is closed, and any unlock error is
                // swallowed so the stream can still be disposed.
                if (!fs.SafeFileHandle.IsClosed)
                    fs.Unlock(0, fs.Length > 0 ? fs.Length : 1);
            }
            catch
            {
            }

            if (!keepOpen)
                fs.Dispose();
        });
    }

    public Stream OpenRead(string path)
    {
        return File.OpenRead(path);
    }

    public Stream Create(string path)
    {
        return File.Create(path);
    }

    public long GetFileSize(string path)
    {
        return new FileInfo(path).Length;
    }

    public WrappedFileInfo GetFileInfo(string path)
    {
        return new WrappedFileInfoImpl(new FileInfo(path));
    }

    public long GetFileSize(SafeHandle handle)
    {
        if (handle is not SafeFileHandle fileHandle)
            throw new ArgumentException("Provided handle is not file handle");

        // GetFileSizeEx reports a 64-bit size; on failure, the last Win32 error becomes a
        // Win32Exception.
        if (!PInvoke.GetFileSizeEx(fileHandle, out long fileSize))
            throw new Win32Exception(Marshal.GetLastPInvokeError());

        return fileSize;
    }

    public FileId GetFileId(SafeHandle handle)
    {
        if (handle is not SafeFileHandle fileHandle)
            throw new ArgumentException("Provided handle is not file handle");

        if (!PInvoke.GetFileInformationByHandle(fileHandle, out BY_HANDLE_FILE_INFORMATION info))
            throw new Win32Exception(Marshal.GetLastPInvokeError());

        // FileId.From builds the id from the low and high file index words of
        // BY_HANDLE_FILE_INFORMATION.
        return FileId.From(info.nFileIndexLow, info.nFileIndexHigh);
    }

    public FileId GetFileId(string path)
    {
        using SafeHandle safeHandle = OpenHandle(path);
        // The path is opened with the default zero-access, fully shared handle only to query the
        // id, and the using closes it afterwards.
        return GetFileId(safeHandle);
    }

    public async Task<string> GetHashAsync(string path, CancellationToken cancellationToken = default)
    {
        await using var fileStream = (FileStream)OpenReadShared(path);

        // Locks the file's current length so that other handles cannot use that range while it is
        // hashed.
        fileStream.Lock(0, fileStream.Length);

        byte[] hashBytes = await SHA1.HashDataAsync(fileStream, cancellationToken);
        // Convert.ToHexString gives uppercase hex with two characters per byte, so a 20-byte SHA1
        // digest becomes a 40-character string.
        return Convert.ToHexString(hashBytes);
    }

    public async Task<string> GetHashAsync(Stream stream, CancellationToken cancellationToken = default)
    {
        // Hashes from the stream's current position to its end; the stream is neither rewound nor
        // disposed here.
        byte[] hashBytes = await SHA1.HashDataAsync(stream, cancellationToken);
        return Convert.ToHexString(hashBytes);
    }

    public async Task<byte[]> GetHashAsync(SafeHandle handle, CancellationToken cancellationToken = default)
    {
        if (handle is not SafeFileHandle fileHandle)
        {
            throw new InvalidOperationException("Wrong file handle provided");
        }

        // A non-owning copy, so the await using disposal of the stream leaves the caller's handle
        // open.
        var newFileHandle = new SafeFileHandle(fileHandle.DangerousGetHandle(), false);
        await using var stream = new FileStream(newFileHandle, FileAccess.Read);

        // Ensure we are at the start of the stream so the whole content is hashed.
        stream.Seek(0, SeekOrigin.Begin);

        // Unlike the other overloads, this one returns the raw 20 digest bytes instead of a hex
        // string.
        return await SHA1.HashDataAsync(stream, cancellationToken);
    }

    public DateTimeOffset GetLastWriteTime(string path)
    {
        // The last write time is tried first and the creation time second; whether the path is a
        // file or a directory decides which pair of getters is used.
        Func<DateTime> primaryGetter;
        Func<DateTime> fallbackGetter;

        if (FileExists(path))
        {
            primaryGetter = () => File.GetLastWriteTimeUtc(path);
            fallbackGetter = () => File.GetCreationTimeUtc(path);
        }
        else if (DirectoryExists(path))
        {
            primaryGetter = () => Directory.GetLastWriteTimeUtc(path);
            fallbackGetter = () => Directory.GetCreationTimeUtc(path);
        }
        else
        {
            _logger.LogDebug("File not found when trying to get last write time: {path}", path);
            throw new FileNotFoundException("File not found when trying to get last write time");
        }

        // TryRead signals failure by its return value. A failure leads to the creation-time
        // fallback and, if that also fails, to the UtcMinValue sentinel, so an existing path
        // yields a value even when both stamps are unreadable.
        if (SafeFileTime.TryRead(primaryGetter, out DateTime value))
        {
            return value;
        }

        _logger.LogWarning("Corrupt last write time on disk, falling back to creation time");
        if (SafeFileTime.TryRead(fallbackGetter, out DateTime fallback))
        {
            return fallback;
        }

        _logger.LogWarning("Corrupt creation time on disk, falling back to MinValue sentinel");
        return SafeFileTime.UtcMinValue;
    }

    public void MoveDir(string path, string destination)
    {
        Directory.Move(path, destination);
    }

    public void Move(string path, string destination)
    {
        // Attributes are read before the move, because afterwards nothing exists at the old path.
        // They decide between the folder rename notification and the item rename notification,
        // which is sent only after MoveFile succeeds.
        FileAttributesEx originalAttributes = GetAttributes(path);

        if (!PInvoke.MoveFile(path, destination))
            throw Win32Marshal.GetExceptionForLastWin32Error();

        ShellChangeNotify.NotifyChange(
            originalAttributes.HasFlag(FileAttributesEx.Directory)
                ? SHCNE_ID.SHCNE_RENAMEFOLDER
                : SHCNE_ID.SHCNE_RENAMEITEM,
            path,
            destination);
    }

    public string GetFilePathByHandle(SafeHandle handle)
    {
        // 255 characters on the stack cover the common case without a heap allocation.
        Span<char> buffer = stackalloc char[255];
        uint path = PInvoke.GetFinalPathNameByHandle(handle, buffer, GETFINALPATHNAMEBYHANDLE_FLAGS.VOLUME_NAME_DOS);

        if (path == 0)
            throw Win32Marshal.GetExceptionForLastWin32Error();

        // When the buffer is too small, the call returns the size needed, including the
        // terminator, instead of a length. A heap buffer of that size is then allocated and the
        // call repeated; for example, a 300-character path first returns 301.
        if (path > 255)
        {
            buffer = new char[path];
            path = PInvoke.GetFinalPathNameByHandle(handle,
                buffer,
                GETFINALPATHNAMEBYHANDLE_FLAGS.VOLUME_NAME_DOS);

            if (path == 0)
                throw Win32Marshal.GetExceptionForLastWin32Error();
        }

        // On success, the return value is the length without the terminator, which bounds the
        // slice. DOS-name results carry the \\?\ prefix, and StripLongPathPrefix is applied to the
        // string before it is returned.
        return new string(buffer[..(int)path]).StripLongPathPrefix();
    }

    public unsafe void Move(SafeHandle handle, string destination)
    {
        // Sized for the fixed part plus the destination and its null terminator; for example,
        // "D:\b.txt" has 8 characters, so room for 9 is reserved.
        int fileStructSize = FILE_RENAME_INFO.SizeOf(destination.Length + 1);
        var retFileInfo = (FILE_RENAME_INFO*)Marshal.AllocHGlobal(fileStructSize);

        try
        {
            // The current path and attributes are captured before the rename, for the notification
            // sent after it.
            string path = GetFilePathByHandle(handle);
            FileAttributesEx originalAttributes = GetAttributes(handle);

            // Zeroes the whole unmanaged block, so fields not set below, such as the root
            // directory handle, stay empty.
            Unsafe.InitBlockUnaligned(retFileInfo, 0, (uint)fileStructSize);
            ref FILE_RENAME_INFO newFileInfo = ref Unsafe.AsRef<FILE_RENAME_INFO>(retFileInfo);

            newFileInfo.Anonymous.ReplaceIfExists = true;
            // The length is in bytes without the terminator, two per UTF-16 character, so the
            // 8-character example gives 16.
            newFileInfo.FileNameLength = (uint)(destination.Length * 2);

            // FileName is a trailing variable-length array, and this span covers the extra room
            // allocated past the struct.
            Span<char> fileNameSpan = newFileInfo.FileName.AsSpan(destination.Length + 1);
            destination.AsSpan().CopyTo(fileNameSpan);
            fileNameSpan[destination.Length] = '\0';

            bool success = PInvoke.SetFileInformationByHandle(
                handle,
                FILE_INFO_BY_HANDLE_CLASS.FileRenameInfo,
                new ReadOnlySpan<byte>(retFileInfo, fileStructSize));

            if (success)
            {
                ShellChangeNotify.NotifyChange(
                    originalAttributes.HasFlag(FileAttributesEx.Directory)
                        ? SHCNE_ID.SHCNE_RENAMEFOLDER
                        : SHCNE_ID.SHCNE_RENAMEITEM,
                    path,
                    destination);
                return;
            }

            // A failed rename throws from the last Win32 error, and the finally frees the
            // unmanaged block on both the success and failure paths.
            throw Win32Marshal.GetExceptionForLastWin32Error();
        }
        finally
        {
            Marshal.FreeHGlobal((IntPtr)retFileInfo);
        }
    }

    public void Delete(string path)
    {
        File.Delete(path);
    }

    public unsafe void Delete(SafeHandle handle)
    {
        if (handle is not SafeFileHandle)
            throw new ArgumentException("Provided handle is not file handle");

        // The path and attributes are read while the handle still names a live item, because the
        // notification needs them.
        string path = GetFilePathByHandle(handle);
        FileAttributesEx attributes = GetAttributes(handle);

        // Setting DeleteFile through FileDispositionInfo puts the item into a delete-pending
        // state; Windows removes it once every open handle to it is closed.
        FILE_DISPOSITION_INFO info = new()
        {
            DeleteFile = true
        };

        // Attempting to mark file for deletion on close with flag FILE_FLAG_DELETE_ON_CLOSE will mark file
        // for deletion immediately, so we need to use this method instead
        bool success = PInvoke.SetFileInformationByHandle(
            handle,
            FILE_INFO_BY_HANDLE_CLASS.FileDispositionInfo,
            new ReadOnlySpan<byte>(&info, sizeof(FILE_DISPOSITION_INFO)));

        if (success)
        {
            ShellChangeNotify.NotifyChange(
                attributes.HasFlag(FileAttributesEx.Directory)
                    ? SHCNE_ID.SHCNE_RMDIR
                    : SHCNE_ID.SHCNE_DELETE,
                path);
            return;
        }

        throw new Win32Exception(Marshal.GetLastPInvokeError());
    }

    public void DeleteDir(string path, bool recursive)
    {
        Directory.Delete(path, recursive);
    }

    public string GetDeconflictingPath(string path)
    {
        // A free path is returned unchanged. Otherwise a numbered suffix, starting at 2, is placed
        // before the extension and raised until no file or directory has that name:
        // "C:\r\report.pdf" becomes "C:\r\report (2).pdf", or "report (3).pdf" if that name is
        // taken.
        if (!FileExists(path) && !DirectoryExists(path))
            return path;

        int pathCounter = 2;
        // Only the last extension is split off, so "data.tar.gz" becomes "data.tar (2).gz", and a
        // name without an extension such as "C:\r\docs" becomes "C:\r\docs (2)".
        string fileExtension = Path.GetExtension(path);
        string initialFileName = path.Substring(0, path.Length - fileExtension.Length);
        string deconflictingPath;

        while (FileExists(deconflictingPath = $"{initialFileName} ({pathCounter})" + fileExtension) ||
            DirectoryExists(deconflictingPath = $"{initialFileName} ({pathCounter})" + fileExtension))
        {
            pathCounter++;
        }

        return $"{initialFileName} ({pathCounter})" + fileExtension;
    }

    public IEnumerable<string> EnumerateDirectories(string path)
    {
        return Directory.EnumerateDirectories(path);
    }

    public IEnumerable<string> EnumerateFiles(string path)
    {
        return Directory.EnumerateFiles(path);
    }

    public bool HasLinkTarget(string path)
    {
        // LinkTarget is non-null only for items that are links, such as symbolic links or
        // junctions.
        var fileInfo = new FileInfo(path);
        return fileInfo.LinkTarget != null;
    }

    public bool HasLinkTarget(SafeHandle handle)
    {
        if (handle is not SafeFileHandle safeFileHandle)
            throw new ArgumentException("Provided handle is not file handle");

        return FileAttributeHelpers.HasLinkTarget(safeFileHandle);
    }

    public bool IsHidden(string path)
    {
        // File.GetAttributes also works on directories, so a hidden folder returns true as well.
        FileAttributes attributes = File.GetAttributes(path);
        return attributes.HasFlag(FileAttributes.Hidden);
    }

    public Task WriteAllBytesAsync(string path, byte[] content, CancellationToken cancellationToken = default)
    {
        return File.WriteAllBytesAsync(path, content, cancellationToken);
    }

    public void ClearReadOnlyAttribute(string path)
    {
        // File.Exists is false both for directories and for missing files, so in either case the
        // attributes are left alone.
        if (!File.Exists(path))
            return;

        FileAttributes fileAttributes = File.GetAttributes(path);
        
        if (!fileAttributes.HasFlag(FileAttributes.ReadOnly))
            return;
        
        // Only the read-only bit is cleared; every other attribute is written back as it was.
        File.SetAttributes(path, fileAttributes & ~FileAttributes.ReadOnly);
    }

    public Task<byte[]> ReadAllBytesAsync(string path, CancellationToken cancellationToken = default)
    {
        return File.ReadAllBytesAsync(path, cancellationToken);
    }

    public DirectoryInfo CreateDirectory(string path)
    {
        return Directory.CreateDirectory(path);
    }

    public unsafe ulong GetCurrentJournalId(SafeHandleReference driveHandleReference)
    {
        USN_JOURNAL_DATA_V0 journalData = new();

        // FSCTL_QUERY_USN_JOURNAL takes no input and fills the journal data struct in place
        // through a span over its memory.
        bool returnValue = PInvoke.DeviceIoControl(driveHandleReference,
            (uint)NativeConstants.FSCTL_QUERY_USN_JOURNAL,
            null,
            new Span<byte>(Unsafe.AsPointer(ref journalData), sizeof(USN_JOURNAL_DATA_V0)),
            null);

        if (!returnValue)
        {
            // A failure is thrown as the exception mapped from the HRESULT of the last Win32
            // error.
            Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
        }

        return journalData.UsnJournalID;
    }

    public bool TryGetUsn(string path, out UsnRecord? usnRecord)
    {
        try
        {
            using SafeWin32FileHandle fileHandle = new(path,
                0,
                FileShare.Read,
                false,
                true);

            // The item is opened with zero access and read-only sharing just for the lookup. Any
            // failure, whether in opening or in GetUsn, is logged and yields a null record and
            // false, and the using closes the handle.
            usnRecord = GetUsn(fileHandle);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while retrieving USN");
            usnRecord = null;
            return false;
        }
    }

    /// <summary>
    /// The low word is cast to uint so that a value with its top bit set is not sign-extended over
    /// the high word: high 1 and low -1 give 0x1_FFFFFFFF, not -1.
    /// </summary>
    private static long FiletimeToLong(FILETIME ft) => (((long)ft.dwHighDateTime) << 32) | (uint)ft.dwLowDateTime;

    /// <summary>
    /// Copies the reason, the USN and both 64-bit reference numbers, cast to FileId.
    /// </summary>
    internal static UsnRecord? ToUsnRecord(USN_RECORD_V2 r)
    {
        return new UsnRecord
        {
            Reason = r.Reason,
            Usn = r.Usn,
            FileId = (FileId)r.FileReferenceNumber,
            ParentFileId = (FileId)r.ParentFileReferenceNumber
        };
    }

    /// <summary>
    /// Version 3 records carry 128-bit file references, so the ids are built from their identifier
    /// bytes.
    /// </summary>
    internal static UsnRecord? ToUsnRecord(USN_RECORD_V3 r)
    {
        return new UsnRecord
        {
            Reason = r.Reason,
            Usn = r.Usn,
            FileId = (FileId)r.FileReferenceNumber.Identifier.AsReadOnlySpan(),
            ParentFileId = (FileId)r.ParentFileReferenceNumber.Identifier.AsReadOnlySpan()
        };
    }

    /// <summary>
    /// Follows the same fallback order as GetLastWriteTime, but for raw FILETIME values. The
    /// primary value is converted first, then the optional fallback, then the UtcMinValue sentinel
    /// is returned, and each failure is logged as a warning.
    /// </summary>
    private DateTime FileTimeToDateTime(FILETIME primary, FILETIME? fallback = null)
    {
        if (SafeFileTime.TryFromFileTimeUtc(FiletimeToLong(primary), out DateTime primaryValue))
        {
            return primaryValue;
        }

        _logger.LogWarning("Corrupt FILETIME on disk, falling back to creation time");
        if (fallback is { } fallbackFt &&
            SafeFileTime.TryFromFileTimeUtc(FiletimeToLong(fallbackFt), out DateTime fallbackValue))
        {
            return fallbackValue;
        }

        _logger.LogWarning("Corrupt creation FILETIME on disk, falling back to MinValue sentinel");
        return SafeFileTime.UtcMinValue;
    }
}
