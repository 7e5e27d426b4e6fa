/*
 * Wraps Windows file-system operations behind the app's file contract, taking a LocalPath, a plain
 * string or an already opened handle. String overloads parse into LocalPath and forward.
 * Path-based members convert through ForIo, which rejects remote drives before producing the Win32
 * form used by .NET and PInvoke calls. Handle-based members require a SafeFileHandle and often
 * wrap its raw value in a non-owning SafeFileHandle, so disposing a temporary FileStream leaves
 * the caller's handle open. Renames and handle deletes capture the item's path and attributes
 * first, then report the change to the Shell through NotifyShell, while the change-journal helpers
 * read volume and per-file USN data via DeviceIoControl.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Data;
using EvriLix.Shared.Utility.Handles;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using R3;
using Windows.Win32;
using Windows.Win32.Storage.FileSystem;
using Windows.Win32.System.Ioctl;
using Windows.Win32.UI.Shell;

namespace EvriLix.Shared;

[ExcludeFromCodeCoverage]
[ExcludeFromCallstackInBugsnag]
public partial class FileOperationWrapper : IFileOperationWrapper, Contracts.Wrappers.IO.IFileOperationWrapper
{
    /// <summary>
    /// Appended to the target path to name the temporary file that WriteAllBytesDurablyAsync writes
    /// before replacing the target; e.g. "a.json" is staged as "a.json.new".
    /// </summary>
    private const string ScratchFileSuffix = ".new";
    /// <summary>
    /// Buffer size passed to the scratch FileStream in WriteAllBytesDurablyAsync.
    /// </summary>
    private const int DefaultStreamBufferSize = 4096;

    private readonly ILogger<FileOperationWrapper> _logger;

    public FileOperationWrapper(ILogger<FileOperationWrapper> logger)
    {
        _logger = logger;
    }

    public FileAttributesEx GetAttributes(LocalPath path)
    {
        return (FileAttributesEx)File.GetAttributes(ForIo(path));
    }

    public FileAttributesEx GetAttributes(SafeHandle handle)
    {
        if (handle is not SafeFileHandle fileHandle)
            throw new ArgumentException("Provided handle is not file handle");

        return (FileAttributesEx)File.GetAttributes(fileHandle);
    }

    public bool FileExists(LocalPath path)
    {
        return File.Exists(ForIo(path));
    }

    public bool DirectoryExists(LocalPath path)
    {
        return Directory.Exists(ForIo(path));
    }

    /// <summary>
    /// FindFirstFile succeeds for any matching directory entry, file or folder, so this reports
    /// true for both; the find handle is closed by the using declaration. A path containing
    /// wildcards matches any entry that fits the pattern.
    /// </summary>
    public bool ValidItemExists(LocalPath path)
    {
        using var findHandle = PInvoke.FindFirstFile(ForIo(path), out _);
        return !findHandle.IsInvalid;
    }

    public Stream OpenReadShared(LocalPath path)
    {
        // FileShare.ReadWrite lets other processes keep reading and writing the file while this
        // stream is open.
        return new FileStream(ForIo(path), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
    }

    public Stream OpenReadShared(SafeHandle handle)
    {
        if (handle is not SafeFileHandle fileHandle)
            throw new ArgumentException("Provided handle is not file handle");

        // The clone does not own the raw handle, so disposing the returned stream leaves the
        // caller's handle open; the caller must keep that handle alive for as long as the stream
        // is used.
        var fs = new FileStream(
            new SafeFileHandle(fileHandle.DangerousGetHandle(), false),
            FileAccess.Read);

        // Reset position
        fs.Seek(0, SeekOrigin.Begin);

        return fs;
    }

    public SafeHandle OpenReadHandle(LocalPath path, FileShare fileShare)
    {
        return (SafeFileHandle)new SafeWin32FileHandle(
            path,
            DesiredAccess.GenericRead,
            fileShare,
            false,
            true);
    }

    /// <summary>
    /// Access 0 requests neither read nor write rights, which still allows metadata queries such as
    /// attributes, file id and final path; the default sharing lets other openers read, write,
    /// rename or delete the item meanwhile.
    /// </summary>
    public SafeHandle OpenHandle(
        LocalPath path,
        DesiredAccess access = 0,
        FileShare fileShare = FileShare.Read | FileShare.Write | FileShare.Delete,
        bool isAsync = false)
    {
        return (SafeFileHandle)new SafeWin32FileHandle(
            path,
            access,
            fileShare,
            isAsync,
            true);
    }

    /// <summary>
    /// Opens the item by its file id, relative to the volume behind driveHandle, rather than by
    /// path.
    /// </summary>
    public SafeHandle OpenHandle(
        SafeHandle driveHandle,
        FileId fileId,
        DesiredAccess access = 0,
        FileShare fileShare = FileShare.Read | FileShare.Write | FileShare.Delete,
        bool isAsync = false)
    {
        return (SafeFileHandle)new SafeWin32FileHandle(
            driveHandle,
            (long)fileId,
            access,
            fileShare,
            true,
            isAsync,
            true,
            false);
    }

    /// <summary>
    /// Returns null instead of throwing; the error code is read from the failed wrapper before it
    /// is disposed, and win32Error is 0 on success.
    /// </summary>
    public SafeHandle? TryOpenHandle(SafeHandle driveHandle, FileId fileId, out int win32Error)
    {
        var h = new SafeWin32FileHandle(
            driveHandle,
            (long)fileId,
            0,
            FileShare.Read | FileShare.Write | FileShare.Delete,
            true,
            false,
            false,
            false);

        if (h.ErrorCode != 0 || h.IsInvalid)
        {
            win32Error = h.ErrorCode;
            h.Dispose();
            return null;
        }

        win32Error = 0;
        return (SafeFileHandle)h;
    }

    public IDisposable LockExclusive(SafeHandle handle)
    {
        if (handle is not SafeFileHandle fileHandle)
            throw new ArgumentException("Provided handle is not file handle");

        // The stream owns fileHandle here, so disposing the returned value closes the caller's
        // handle too.
        var fs = new FileStream(fileHandle, FileAccess.Read);

        // CompositeDisposable releases the lock first and then disposes the stream.
        return new CompositeDisposable(
            LockExclusive(fs),
            fs);
    }

    public IDisposable LockExclusive(SafeHandle handle, bool keepOpen)
    {
        if (handle is not SafeFileHandle fileHandle)
            throw new ArgumentException("Provided handle is not file handle");

        // With keepOpen the stream gets a non-owning clone, so the caller's handle survives
        // disposal; without it the stream takes ownership and closes the handle.
        var fs = new FileStream(
            keepOpen ? new SafeFileHandle(fileHandle.DangerousGetHandle(), false) : fileHandle,
            FileAccess.Read);

        return new CompositeDisposable(
            LockExclusive(fs, keepOpen),
            fs);
    }

    public IDisposable LockExclusive(Stream stream, bool keepOpen = false)
    {
        // Only FileStream supports byte-range locks; any other stream gets a no-op disposable and
        // no lock.
        if (stream is not FileStream fs)
        {
            return Disposable.Empty;
        }
        // An empty file is locked over one byte so the region is never zero-length; e.g. length 0
        // locks the range 0..1, length 500 locks 0..500.
        fs.Lock(0, fs.Length > 0 ? fs.Length : 1);
        return Disposable.Create(() =>
        {
            try
            {
                // The unlock range is recomputed from the current length, and unlocking is skipped
                // once the handle is closed, since a closed handle no longer holds the lock.
                if (!fs.SafeFileHandle.IsClosed)
                {
                    fs.Unlock(0, fs.Length > 0 ? fs.Length : 1);
                }
            }
            catch (Exception)
            {
                // Ignore. Something is wrong with handling of stream dispose or closing
            }

            // With keepOpen the stream stays open for the caller; otherwise releasing the lock
            // also disposes it.
            if (!keepOpen)
            {
                fs.Dispose();
            }
        });
    }

    public Stream OpenRead(LocalPath path)
    {
        return File.OpenRead(ForIo(path));
    }

    public Stream Create(LocalPath path)
    {
        return File.Create(ForIo(path));
    }

    public long GetFileSize(LocalPath path)
    {
        return new FileInfo(ForIo(path)).Length;
    }

    public WrappedFileInfo GetFileInfo(LocalPath path)
    {
        return new WrappedFileInfoImpl(new FileInfo(ForIo(path)));
    }

    public long GetFileSize(SafeHandle handle)
    {
        if (handle is not SafeFileHandle fileHandle)
            throw new ArgumentException("Provided handle is not file handle");

        // Failures are turned into a Win32Exception using the last PInvoke error captured right
        // after the call.
        if (!PInvoke.GetFileSizeEx(fileHandle, out var size))
            throw new Win32Exception(Marshal.GetLastPInvokeError());

        return size;
    }

    public FileId GetFileId(SafeHandle handle)
    {
        if (handle is not SafeFileHandle fileHandle)
            throw new ArgumentException("Provided handle is not file handle");

        if (!PInvoke.GetFileInformationByHandle(fileHandle, out var info))
            throw new Win32Exception(Marshal.GetLastPInvokeError());

        // The file index arrives as low and high 32-bit halves, which FileId.From recombines.
        return FileId.From(info.nFileIndexLow, info.nFileIndexHigh);
    }

    public FileId GetFileId(LocalPath path)
    {
        // Opens with the default zero access and full sharing, so the id can be read while others
        // hold the file open; the handle is closed before returning.
        using var fileHandle = OpenHandle(path);
        return GetFileId(fileHandle);
    }

    public async Task<string> GetHashAsync(
        LocalPath path,
        CancellationToken cancellationToken = default)
    {
        // The stream is opened with read-write sharing, then its whole length is locked so other
        // writers cannot change the bytes while they are hashed.
        await using var fileStream = (FileStream)OpenReadShared(path);

        fileStream.Lock(0, fileStream.Length);

        // Returns the SHA-1 digest as uppercase hex, 40 characters for its 20 bytes.
        return Convert.ToHexString(
            await SHA1.HashDataAsync(fileStream, cancellationToken));
    }

    public async Task<string> GetHashAsync(
        Stream stream,
        CancellationToken cancellationToken = default)
    {
        // Hashes from the stream's current position to its end; the caller positions the stream
        // and keeps ownership of it.
        return Convert.ToHexString(
            await SHA1.HashDataAsync(stream, cancellationToken));
    }

    public async Task<byte[]> GetHashAsync(
        SafeHandle handle,
        CancellationToken cancellationToken = default)
    {
        if (handle is not SafeFileHandle fileHandle)
            throw new InvalidOperationException("Wrong file handle provided");

        // A non-owning clone lets the temporary stream be disposed without closing the caller's
        // handle, and the seek makes the hash cover the file from its first byte. Returns the raw
        // 20-byte digest rather than hex.
        var handleClone = new SafeFileHandle(fileHandle.DangerousGetHandle(), false);
        await using var stream = new FileStream(handleClone, FileAccess.Read);

        stream.Seek(0, SeekOrigin.Begin);

        return await SHA1.HashDataAsync(stream, cancellationToken);
    }

    public DateTimeOffset GetLastWriteTime(LocalPath path)
    {
        var win32 = ForIo(path);
        Func<DateTime> primary;
        Func<DateTime> fallback;
        // Files are checked before directories; a path that is neither is logged at debug level
        // and throws FileNotFoundException.
        if (FileExists(path))
        {
            primary  = () => File.GetLastWriteTimeUtc(win32);
            fallback = () => File.GetCreationTimeUtc(win32);
        }
        else if (DirectoryExists(path))
        {
            primary  = () => Directory.GetLastWriteTimeUtc(win32);
            fallback = () => Directory.GetCreationTimeUtc(win32);
        }
        else
        {
            _logger.LogDebug("File not found when trying to get last write time: {path}", path);
            throw new FileNotFoundException("File not found when trying to get last write time");
        }

        // SafeFileTime.TryRead guards against a stored timestamp that cannot be converted; the
        // chain falls back from last write time to creation time and finally to
        // SafeFileTime.UtcMinValue, logging a warning at each step.
        if (SafeFileTime.TryRead(primary, out var value))
        {
            return value;
        }

        _logger.LogWarning("Corrupt last write time on disk, falling back to creation time");

        if (SafeFileTime.TryRead(fallback, out value))
        {
            return value;
        }

        _logger.LogWarning("Corrupt creation time on disk, falling back to MinValue sentinel");

        return SafeFileTime.UtcMinValue;
    }

    public void MoveDir(LocalPath path, LocalPath destination)
    {
        Directory.Move(ForIo(path), ForIo(destination));
        NotifyShell(SHCNE_ID.SHCNE_RENAMEFOLDER, path, destination);
    }

    public void Move(LocalPath path, LocalPath destination)
    {
        // Attributes are read before the move because afterwards the source path no longer exists;
        // they decide whether the Shell is told of a folder rename or an item rename.
        var attributes = GetAttributes(path);

        // MoveFile does not replace an existing destination; on failure the last Win32 error
        // becomes an exception and no Shell notification is sent.
        var res = PInvoke.MoveFile(ForIo(path), ForIo(destination));
        if (!res)
        {
            throw Win32Marshal.GetExceptionForLastWin32Error();
        }

        NotifyShell(attributes.HasFlag(FileAttributesEx.Directory)
                ? SHCNE_ID.SHCNE_RENAMEFOLDER
                : SHCNE_ID.SHCNE_RENAMEITEM,
            path,
            destination);
    }

    public LocalPath GetFilePathByHandle(SafeHandle handle)
    {
        // The first call uses a 255-character stack buffer; when the path is longer, the API
        // returns the required size including the terminating null and the call is repeated into a
        // heap array of that size.
        Span<char> span = stackalloc char[255];
        var len = PInvoke.GetFinalPathNameByHandle(
            handle,
            span,
            GETFINALPATHNAMEBYHANDLE_FLAGS.FILE_NAME_OPENED);
        if (len == 0)
        {
            throw Win32Marshal.GetExceptionForLastWin32Error();
        }

        // E.g. a 300-character path makes the first call return 301, a 301-character array is
        // allocated, and the second call returns 300, the length without the null.
        if (len > 255)
        {
            var chars = new char[len];
            span = chars;
            len = PInvoke.GetFinalPathNameByHandle(
                handle,
                span,
                GETFINALPATHNAMEBYHANDLE_FLAGS.FILE_NAME_OPENED);
            if (len == 0)
            {
                throw Win32Marshal.GetExceptionForLastWin32Error();
            }
        }

        // Only the returned length is copied, so the terminating null and unused buffer space are
        // left out.
        var path = new string(span.Slice(0, (int)len));
        return LocalPath.Parse(path);
    }

    // The sync engine's copy of the contract takes the path as a string.
    string Contracts.Wrappers.IO.IFileOperationWrapper.GetFilePathByHandle(SafeHandle handle) =>
        GetFilePathByHandle(handle).ToString();

    public unsafe void Move(SafeHandle handle, LocalPath destination)
    {
        // The destination is checked for a remote drive here because this overload does not go
        // through ForIo.
        FileSystemHelper.ThrowIfRemoteDrive(destination);

        var destinationPath = destination.ForWin32();

        // Sized for the fixed FILE_RENAME_INFO header plus the destination name and its
        // terminating null.
        var dispositionSize = FILE_RENAME_INFO.SizeOf(destinationPath.Length + 1);
        var ptr = Marshal.AllocHGlobal(dispositionSize);
        try
        {
            // Path and attributes are taken before the rename, since afterwards the handle
            // resolves to the new name; they feed the Shell notification.
            var path = GetFilePathByHandle(handle);
            var attributes = GetAttributes(handle);

            Unsafe.InitBlockUnaligned(
                ptr.ToPointer(),
                0,
                (uint)dispositionSize); // Need to ensure entire FILE_RENAME_INFO struct is zeroed out

            // Because the block was zeroed, ReplaceIfExists stays false and RootDirectory stays
            // null, so the rename fails when the destination exists and FileName is taken as a
            // full path.
            ref var disposition = ref Unsafe.AsRef<FILE_RENAME_INFO>(ptr.ToPointer());

            // FileNameLength is in bytes and excludes the null; e.g. a 20-character destination
            // gives 40.
            disposition.FileNameLength = (uint)(destinationPath.Length * sizeof(char));

            // Views the trailing name field as a span over the allocated space, one character
            // longer than the destination so it can hold the null.
            var fileNameWithNul = disposition.FileName.AsSpan(destinationPath.Length + 1);

            destinationPath.AsSpan().CopyTo(fileNameWithNul);
            fileNameWithNul[destinationPath.Length] = '\0';

            var res = PInvoke.SetFileInformationByHandle(
                handle,
                FILE_INFO_BY_HANDLE_CLASS.FileRenameInfo,
                new ReadOnlySpan<byte>(ptr.ToPointer(), dispositionSize));
            if (res)
            {
                NotifyShell(attributes.HasFlag(FileAttributesEx.Directory)
                        ? SHCNE_ID.SHCNE_RENAMEFOLDER
                        : SHCNE_ID.SHCNE_RENAMEITEM,
                    path,
                    destination);
            }
            else
            {
                throw Win32Marshal.GetExceptionForLastWin32Error();
            }
        }
        finally
        {
            // The unmanaged block is freed on every exit, including when the path lookup or the
            // rename throws.
            Marshal.FreeHGlobal(ptr);
        }
    }

    public void Delete(LocalPath path)
    {
        File.Delete(ForIo(path));
    }

    public unsafe void Delete(SafeHandle handle)
    {
        if (handle is not SafeFileHandle)
            throw new ArgumentException("Provided handle is not file handle");

        // Path and attributes are captured before the item is marked for deletion, since they
        // describe it in the Shell notification.
        var path = GetFilePathByHandle(handle);

        var attributes = GetAttributes(handle);

        // Setting DeleteFile marks the item for deletion; the file system removes it once every
        // handle to it, including this one, is closed.
        FILE_DISPOSITION_INFO di = new()
        {
            DeleteFile = true
        };
        var res = PInvoke.SetFileInformationByHandle(
            handle,
            FILE_INFO_BY_HANDLE_CLASS.FileDispositionInfo,
            new ReadOnlySpan<byte>(&di, sizeof(FILE_DISPOSITION_INFO)));

        if (res)
        {
            NotifyShell(attributes.HasFlag(FileAttributesEx.Directory)
                    ? SHCNE_ID.SHCNE_RMDIR
                    : SHCNE_ID.SHCNE_DELETE,
                path);
        }
        else
        {
            throw new Win32Exception(Marshal.GetLastPInvokeError());
        }
    }

    public void DeleteDir(LocalPath path, bool recursive)
    {
        Directory.Delete(ForIo(path), recursive);
    }

    public LocalPath GetDeconflictingPath(LocalPath path)
    {
        // A path that is neither a file nor a directory is returned unchanged.
        if (!FileExists(path) && !DirectoryExists(path))
            return path;

        // A path without a parent falls back to itself as the folder.
        var folderPath = path.Parent ?? path;
        var fileName = path.Name;
        var extension = Path.GetExtension(fileName);
        // Only the last extension is split off; e.g. "report.txt" gives "report" and ".txt",
        // "archive.tar.gz" gives "archive.tar" and ".gz", and "notes" has no extension.
        var pathWithoutExtension = extension.Length > 0
            ? fileName[..^extension.Length]
            : fileName;

        // Numbering starts at 2, so a taken "report.txt" leads to tries of "report (2).txt", then
        // "report (3).txt", until a name is neither a file nor a directory.
        var counter = 2;
        LocalPath nextTestPath;

        do
        {
            // Each candidate name is passed through PathSanitizer before it is combined with the
            // folder.
            var sanitizedPath = PathSanitizer.SanitizeFile($"{pathWithoutExtension} ({counter}){extension}");
            nextTestPath = folderPath.Combine(sanitizedPath);
            counter++;
        }
        while (FileExists(nextTestPath) || DirectoryExists(nextTestPath));

        return nextTestPath;
    }

    public IEnumerable<LocalPath> EnumerateDirectories(LocalPath path)
    {
        // Enumeration is lazy; each entry is parsed into a LocalPath as it is read.
        return Directory.EnumerateDirectories(ForIo(path)).Select(LocalPath.Parse);
    }

    public IEnumerable<LocalPath> EnumerateFiles(LocalPath path)
    {
        return Directory.EnumerateFiles(ForIo(path)).Select(LocalPath.Parse);
    }

    public bool HasLinkTarget(LocalPath path)
    {
        // True when .NET reports a link target, as for a symbolic link or junction.
        return new FileInfo(ForIo(path)).LinkTarget != null;
    }

    public bool HasLinkTarget(SafeHandle handle)
    {
        if (handle is not SafeFileHandle fileHandle)
        {
            throw new ArgumentException("Provided handle is not file handle");
        }

        return FileAttributeHelpers.HasLinkTarget(fileHandle);
    }

    public bool IsHidden(LocalPath path)
    {
        return File.GetAttributes(ForIo(path)).HasFlag(FileAttributes.Hidden);
    }

    public Task WriteAllBytesAsync(
        LocalPath path,
        byte[] content,
        CancellationToken cancellationToken = default)
    {
        return File.WriteAllBytesAsync(ForIo(path), content, cancellationToken);
    }

    /// <summary>
    /// Writes the content to a scratch file beside the target with write-through, then moves it
    /// over the target with overwrite, so the target is only replaced after the full content has
    /// been written.
    /// </summary>
    public async Task WriteAllBytesDurablyAsync(
        LocalPath path,
        byte[] content,
        CancellationToken cancellationToken = default)
    {
        var target = ForIo(path);
        var scratch = target + ScratchFileSuffix;

        try
        {
            // FileMode.Create truncates any scratch file left from an earlier attempt,
            // FileShare.None keeps other openers out while writing, and WriteThrough asks the OS
            // to pass writes straight to the disk.
            await using (var stream = new FileStream(
                scratch,
                FileMode.Create,
                FileAccess.Write,
                FileShare.None,
                DefaultStreamBufferSize,
                FileOptions.WriteThrough))
            {
                await stream.WriteAsync(content, cancellationToken).ConfigureAwait(false);
            }

            // Runs after the stream is disposed, so the scratch file is flushed and closed before
            // it is renamed over the target.
            File.Move(scratch, target, overwrite: true);
        }
        catch
        {
            // On any failure, including cancellation, the scratch file is removed where possible
            // and the original exception is rethrown; only IO and access errors from this cleanup
            // are swallowed.
            try
            {
                File.Delete(scratch);
            }
            catch (Exception cleanupEx) when (cleanupEx is IOException or UnauthorizedAccessException)
            {
                // best-effort cleanup; original failure is what callers need to see
            }

            throw;
        }
    }

    public void ClearReadOnlyAttribute(LocalPath path)
    {
        // Only files are touched; a missing path or a directory returns without change, as does a
        // file whose ReadOnly flag is not set.
        if (!FileExists(path))
        {
            return;
        }

        var win32 = ForIo(path);
        var attrs = File.GetAttributes(win32);
        if (!attrs.HasFlag(FileAttributes.ReadOnly))
        {
            return;
        }

        // Clears only the ReadOnly bit and keeps every other attribute as read.
        File.SetAttributes(win32, attrs & ~FileAttributes.ReadOnly);
    }

    public Task<byte[]> ReadAllBytesAsync(
        LocalPath path,
        CancellationToken cancellationToken = default)
    {
        return File.ReadAllBytesAsync(ForIo(path), cancellationToken);
    }

    public DirectoryInfo CreateDirectory(LocalPath path)
    {
        return Directory.CreateDirectory(ForIo(path));
    }

    public unsafe ulong GetCurrentJournalId(SafeHandleReference driveHandleReference)
    {
        // Queries the change journal of the volume behind the handle reference, which must refer
        // to a volume; failure throws through the HRESULT built from the last Win32 error.
        var data = default(USN_JOURNAL_DATA_V0);

        if (!PInvoke.DeviceIoControl(
                driveHandleReference,
                PInvoke.FSCTL_QUERY_USN_JOURNAL,
                null,
                new Span<byte>(&data, sizeof(USN_JOURNAL_DATA_V0)),
                null))
        {
            Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
        }

        return data.UsnJournalID;
    }

    /// <summary>
    /// Reads the item's last change journal record: a V2 record, or V3 where the volume uses 128-bit
    /// file ids.
    /// </summary>
    public unsafe UsnRecord GetUsn(SafeHandle handle)
    {
        // A 1 KB stack buffer receives one USN record, including its file name.
        Span<byte> buffer = stackalloc byte[1024];
        if (!PInvoke.DeviceIoControl(handle, PInvoke.FSCTL_READ_FILE_USN_DATA, null, buffer, null))
        {
            throw new Win32Exception(Marshal.GetLastPInvokeError());
        }

        fixed (byte* record = buffer)
        {
            // The major version is read through the V2 layout because both versions begin with the
            // same length and version fields; version 3 means 128-bit file ids, and any other
            // version is read as V2.
            return ((USN_RECORD_V2*)record)->MajorVersion == 3
                ? ToUsnRecord(*(USN_RECORD_V3*)record)
                : ToUsnRecord(*(USN_RECORD_V2*)record);
        }
    }

    public unsafe FileAttributeTag GetAttributeTag(SafeHandle handle)
    {
        FILE_ATTRIBUTE_TAG_INFO info;
        // FileAttributeTagInfo returns the attributes together with the reparse tag, which is zero
        // for items that are not reparse points.
        if (!PInvoke.GetFileInformationByHandleEx(handle, FILE_INFO_BY_HANDLE_CLASS.FileAttributeTagInfo,
                new Span<byte>(&info, sizeof(FILE_ATTRIBUTE_TAG_INFO))))
        {
            throw new Win32Exception(Marshal.GetLastPInvokeError());
        }

        return new FileAttributeTag { Attributes = (FileAttributesEx)info.FileAttributes, ReparseTag = info.ReparseTag };
    }

    public FileHandleInfo GetHandleInfo(SafeHandle handle)
    {
        if (!PInvoke.GetFileInformationByHandle(handle, out var info))
            throw new Win32Exception(Marshal.GetLastPInvokeError());

        // Combines three handle queries: basic information, the final path for the name, and the
        // attribute tag for the reparse tag.
        return new FileHandleInfo
        {
            Name = Path.GetFileName(GetFilePathByHandle(handle).ForWin32().TrimEnd('\\')),
            Attributes = (FileAttributesEx)info.dwFileAttributes,
            Length = ((long)info.nFileSizeHigh << 32) | info.nFileSizeLow,
            FileId = FileId.From(info.nFileIndexLow, info.nFileIndexHigh),
            ReparsePointTag = GetAttributeTag(handle).ReparseTag,
            NumberOfLinks = info.nNumberOfLinks,
            CreationTimeUtc = DateTime.FromFileTimeUtc(FiletimeToLong(info.ftCreationTime)),
            LastWriteTimeUtc = DateTime.FromFileTimeUtc(FiletimeToLong(info.ftLastWriteTime)),
        };
    }

    public bool TryGetUsn(LocalPath path, out UsnRecord usnRecord)
    {
        try
        {
            // Opened with zero access and read sharing only, and held just for the duration of the
            // read.
            using var handle = new SafeWin32FileHandle(
                path,
                0,
                FileShare.Read,
                false,
                true);

            usnRecord = GetUsn((SafeFileHandle)handle);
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
    /// Path-based members route through here so remote drives are rejected before the path's Win32
    /// form is used.
    /// </summary>
    private static string ForIo(LocalPath path)
    {
        FileSystemHelper.ThrowIfRemoteDrive(path);
        return path.ForWin32();
    }

    private void NotifyShell(SHCNE_ID type, LocalPath path, LocalPath? secondPath = default)
    {
        // Skips the notification when either path exceeds what the Shell accepts; the second path
        // is given only for renames.
        if (path.IsTooLongForShell || secondPath is { IsTooLongForShell: true })
        {
            _logger.LogDebug("Skipping SHChangeNotify; path too long for Shell");
            return;
        }

        ShellChangeNotify.NotifyChange(type, path.ToString(), secondPath?.ToString());
    }

    public FileAttributesEx GetAttributes(string path)
    {
        return GetAttributes(LocalPath.Parse(path));
    }

    public bool FileExists(string path)
    {
        // A null string yields false rather than reaching LocalPath.Parse; most other string
        // overloads pass the value straight to Parse.
        return path != null && FileExists(LocalPath.Parse(path));
    }

    public bool DirectoryExists(string path)
    {
        return path != null && DirectoryExists(LocalPath.Parse(path));
    }

    public bool ValidItemExists(string path)
    {
        return ValidItemExists(LocalPath.Parse(path));
    }

    public Stream OpenReadShared(string path)
    {
        return OpenReadShared(LocalPath.Parse(path));
    }

    public SafeHandle OpenReadHandle(string path, FileShare fileShare)
    {
        return OpenReadHandle(LocalPath.Parse(path), fileShare);
    }

    public SafeHandle OpenHandle(
        string path,
        DesiredAccess access = 0,
        FileShare fileShare = FileShare.Read | FileShare.Write | FileShare.Delete,
        bool isAsync = false)
    {
        return OpenHandle(LocalPath.Parse(path), access, fileShare, isAsync);
    }

    public Stream OpenRead(string path)
    {
        return OpenRead(LocalPath.Parse(path));
    }

    public Stream Create(string path)
    {
        return Create(LocalPath.Parse(path));
    }

    public Task<string> GetHashAsync(
        string path,
        CancellationToken cancellationToken = default)
    {
        return GetHashAsync(LocalPath.Parse(path), cancellationToken);
    }

    public long GetFileSize(string path)
    {
        return GetFileSize(LocalPath.Parse(path));
    }

    public WrappedFileInfo GetFileInfo(string path)
    {
        return GetFileInfo(LocalPath.Parse(path));
    }

    public DateTimeOffset GetLastWriteTime(string path)
    {
        return GetLastWriteTime(LocalPath.Parse(path));
    }

    public void MoveDir(string path, string destination)
    {
        MoveDir(LocalPath.Parse(path), LocalPath.Parse(destination));
    }

    public void Move(string path, string destination)
    {
        Move(LocalPath.Parse(path), LocalPath.Parse(destination));
    }

    public void Move(SafeHandle handle, string destination)
    {
        Move(handle, LocalPath.Parse(destination));
    }

    public void Delete(string path)
    {
        Delete(LocalPath.Parse(path));
    }

    public void DeleteDir(string path, bool recursive)
    {
        DeleteDir(LocalPath.Parse(path), recursive);
    }

    public string GetDeconflictingPath(string path)
    {
        return GetDeconflictingPath(LocalPath.Parse(path)).ToString();
    }

    public IEnumerable<string> EnumerateDirectories(string path)
    {
        return EnumerateDirectories(LocalPath.Parse(path)).Select(p => p.ToString());
    }

    public IEnumerable<string> EnumerateFiles(string path)
    {
        return EnumerateFiles(LocalPath.Parse(path)).Select(p => p.ToString());
    }

    public bool HasLinkTarget(string path)
    {
        return HasLinkTarget(LocalPath.Parse(path));
    }

    public bool IsHidden(string path)
    {
        return IsHidden(LocalPath.Parse(path));
    }

    public Task WriteAllBytesAsync(
        string path,
        byte[] content,
        CancellationToken cancellationToken = default)
    {
        return WriteAllBytesAsync(LocalPath.Parse(path), content, cancellationToken);
    }

    public void ClearReadOnlyAttribute(string path)
    {
        ClearReadOnlyAttribute(LocalPath.Parse(path));
    }

    public Task<byte[]> ReadAllBytesAsync(
        string path,
        CancellationToken cancellationToken = default)
    {
        return ReadAllBytesAsync(LocalPath.Parse(path), cancellationToken);
    }

    public DirectoryInfo CreateDirectory(string path)
    {
        return CreateDirectory(LocalPath.Parse(path));
    }

    public bool TryGetUsn(string path, out UsnRecord usnRecord)
    {
        return TryGetUsn(LocalPath.Parse(path), out usnRecord);
    }

    public FileId GetFileId(string path)
    {
        return GetFileId(LocalPath.Parse(path));
    }

    private static long FiletimeToLong(FILETIME ft)
    {
        // The low half is cast to uint because FILETIME stores it as a signed int; e.g. a low
        // value of -1 would otherwise sign-extend to all ones and overwrite the high half, while
        // as uint it stays 0xFFFFFFFF.
        return ((long)ft.dwHighDateTime << 32) | (uint)ft.dwLowDateTime;
    }

    internal static UsnRecord ToUsnRecord(USN_RECORD_V2 r)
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
    /// V3 records carry 128-bit ids as byte arrays, which are converted to FileId from their bytes.
    /// </summary>
    internal static UsnRecord ToUsnRecord(USN_RECORD_V3 r)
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
    /// Converts a FILETIME with a fallback chain: the primary value, then the optional fallback,
    /// then SafeFileTime.UtcMinValue, logging a warning for each value that cannot be converted.
    /// </summary>
    private DateTime ReadFileTime(FILETIME primary, FILETIME? fallback = null)
    {
        if (SafeFileTime.TryFromFileTimeUtc(FiletimeToLong(primary), out var dt))
        {
            return dt;
        }

        _logger.LogWarning("Corrupt FILETIME on disk, falling back to creation time");

        if (fallback is { } fb && SafeFileTime.TryFromFileTimeUtc(FiletimeToLong(fb), out dt))
        {
            return dt;
        }

        _logger.LogWarning("Corrupt creation FILETIME on disk, falling back to MinValue sentinel");

        return SafeFileTime.UtcMinValue;
    }
}
