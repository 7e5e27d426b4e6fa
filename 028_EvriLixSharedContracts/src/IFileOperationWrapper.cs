using EvriLix.Shared.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts
{
    /// <summary>
    /// Wraps file system calls so callers can use either a parsed LocalPath or an already open
    /// SafeHandle for the same operation.
    /// </summary>
    public interface IFileOperationWrapper
    {
        FileAttributesEx GetAttributes(LocalPath path);
        FileAttributesEx GetAttributes(SafeHandle handle);
        bool FileExists(LocalPath path);
        bool DirectoryExists(LocalPath path);
        bool ValidItemExists(LocalPath path);
        Stream OpenReadShared(LocalPath path);
        Stream OpenReadShared(SafeHandle handle);
        SafeHandle OpenReadHandle(LocalPath path, FileShare fileShare);
        /// <summary>
        /// The default share mode lets other processes read, write and delete the file while this
        /// handle stays open.
        /// </summary>
        SafeHandle OpenHandle(LocalPath path, DesiredAccess access = DesiredAccess.None, FileShare fileShare = FileShare.Read | FileShare.Write | FileShare.Delete, bool isAsync = false);
        /// <summary>
        /// Opens by FileId relative to a drive handle, so the item is reached even after it has
        /// been renamed or moved.
        /// </summary>
        SafeHandle OpenHandle(SafeHandle driveHandle, FileId fileId, DesiredAccess access = DesiredAccess.None, FileShare fileShare = FileShare.Read | FileShare.Write | FileShare.Delete, bool isAsync = false);
        // Returns null on NOT_FOUND / PATH_NOT_FOUND (benign race). Other Win32 errors are
        // surfaced via the out parameter so the caller can distinguish "dir was deleted" from
        // "dir is held with incompatible sharing" and "access denied".
        SafeHandle? TryOpenHandle(SafeHandle driveHandle, FileId fileId, out int win32Error);
        FileAttributeTag GetAttributeTag(SafeHandle handle);
        /// <summary>
        /// The returned IDisposable holds the exclusive lock until it is disposed.
        /// </summary>
        IDisposable LockExclusive(SafeHandle handle);
        /// <summary>
        /// With keepOpen set, disposing the lock does not close the handle.
        /// </summary>
        IDisposable LockExclusive(SafeHandle handle, bool keepOpen);
        /// <summary>
        /// With the default keepOpen false, disposing the lock also closes the stream.
        /// </summary>
        IDisposable LockExclusive(Stream stream, bool keepOpen = false);

        Stream OpenRead(LocalPath path);

        Stream Create(LocalPath path);
        /// <summary>
        /// The path and stream overloads return the hash as a string, while the handle overload
        /// returns raw bytes.
        /// </summary>
        Task<string> GetHashAsync(LocalPath path, CancellationToken cancellationToken = default);
        Task<string> GetHashAsync(Stream stream, CancellationToken cancellationToken = default);
        Task<byte[]> GetHashAsync(SafeHandle handle, CancellationToken cancellationToken = default);
        long GetFileSize(LocalPath path);
        long GetFileSize(SafeHandle handle);
        WrappedFileInfo GetFileInfo(LocalPath path);
        DateTimeOffset GetLastWriteTime(LocalPath path);
        void MoveDir(LocalPath path, LocalPath destination);
        void Move(LocalPath path, LocalPath destination);
        void Move(SafeHandle handle, LocalPath destination);
        void Delete(LocalPath path);
        void Delete(SafeHandle handle);
        void DeleteDir(LocalPath path, bool recursive);
        /// <summary>
        /// Returns a path that does not clash with an existing item, for use when a name is already
        /// taken.
        /// </summary>
        LocalPath GetDeconflictingPath(LocalPath path);
        IEnumerable<LocalPath> EnumerateDirectories(LocalPath path);
        IEnumerable<LocalPath> EnumerateFiles(LocalPath path);

        /// <summary>
        /// Determines whether the specified path is a link that has a target path, like a symbolic link.
        /// </summary>
        /// <param name="path"></param>
        /// <returns><see langword="true">.</see></returns>
        bool HasLinkTarget(LocalPath path);

        /// <summary>
        /// Determines whether the specified path is a link that has a target path, like a symbolic link.
        /// </summary>
        /// <param name="handle"></param>
        /// <returns><see langword="true">.</see></returns>
        bool HasLinkTarget(SafeHandle handle);
        /// <summary>
        /// Checks if file has 'hidden' attribute.
        /// </summary>
        bool IsHidden(LocalPath path);

        /// <summary>
        /// Replaces the file contents with the contents of the 'content' array variable.
        /// First it writes the contents to a temporary file, then it replaces the target file contents with atomic rename from temporary file.
        /// This ensures that the contents are never partially written.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="content"></param>
        /// <param name="cancellationToken"></param>
        Task WriteAllBytesAsync(LocalPath path, byte[] content, CancellationToken cancellationToken = default);

        /// <remarks>
        /// Same as <see cref="WriteAllBytesAsync"/>, but additionally calls   <see cref="RandomAccess.FlushToDisk"/> to ensure the data has been written to disk.
        /// </remarks>
        Task WriteAllBytesDurablyAsync(LocalPath path, byte[] content, CancellationToken cancellationToken = default);

        /// <summary>
        /// If the provided file has a ReadOnly attribute, it will be removed. If the provided file is a directory, all files and directories inside will also have the ReadOnly attribute removed.
        /// </summary>
        void ClearReadOnlyAttribute(LocalPath path);

        /// <summary>
        /// Reads entire file into a byte array.
        /// </summary>
        /// <returns>file as binary array.</returns>
        /// <exception cref="IOException"><see cref="IOException">.</see>.</exception>
        Task<byte[]> ReadAllBytesAsync(LocalPath path, CancellationToken cancellationToken = default);

        /// <summary>
        /// Creates directory at the specified path. Root drives always exist and will never cause an exception.
        /// </summary>
        /// <returns>File-system entry for the specified path.</returns>
        DirectoryInfo CreateDirectory(LocalPath path);

        /// <summary>
        /// Reads the change journal record for the item behind the handle.
        /// </summary>
        UsnRecord GetUsn(SafeHandle handle);
        /// <summary>
        /// Returns false, instead of throwing, when no record can be read for the path.
        /// </summary>
        bool TryGetUsn(LocalPath path, out UsnRecord usnRecord);
        LocalPath GetFilePathByHandle(SafeHandle handle);
        FileId GetFileId(SafeHandle handle);
        FileId GetFileId(LocalPath path);
        FileHandleInfo GetHandleInfo(SafeHandle handle);
        /// <summary>
        /// The journal id changes when the journal is recreated, so stored USNs should only be
        /// compared with ones from the same id.
        /// </summary>
        ulong GetCurrentJournalId(SafeHandleReference driveHandleReference);

        // Legacy methods kept for internal calling
        #region Legacy
        FileAttributesEx GetAttributes(string path) => GetAttributes(LocalPath.Parse(path));

        /// <summary>
        /// A null path returns false before LocalPath.Parse is reached; the other string overloads
        /// parse their input without this check.
        /// </summary>
        bool FileExists(string path) => path != null && FileExists(LocalPath.Parse(path));

        /// <summary>
        /// Same null guard as FileExists: a null path means the directory does not exist.
        /// </summary>
        bool DirectoryExists(string path) => path != null && DirectoryExists(LocalPath.Parse(path));

        bool ValidItemExists(string path) => ValidItemExists(LocalPath.Parse(path));

        Stream OpenReadShared(string path) => OpenReadShared(LocalPath.Parse(path));

        SafeHandle OpenReadHandle(string path, FileShare fileShare) => OpenReadHandle(LocalPath.Parse(path), fileShare);

        SafeHandle OpenHandle(string path, DesiredAccess access = DesiredAccess.None, FileShare fileShare = FileShare.Read | FileShare.Write | FileShare.Delete, bool isAsync = false)
            => OpenHandle(LocalPath.Parse(path), access, fileShare, isAsync);

        Stream OpenRead(string path) => OpenRead(LocalPath.Parse(path));

        Stream Create(string path) => Create(LocalPath.Parse(path));

        Task<string> GetHashAsync(string path, CancellationToken cancellationToken = default) => GetHashAsync(LocalPath.Parse(path), cancellationToken);

        long GetFileSize(string path) => GetFileSize(LocalPath.Parse(path));

        WrappedFileInfo GetFileInfo(string path) => GetFileInfo(LocalPath.Parse(path));

        DateTimeOffset GetLastWriteTime(string path) => GetLastWriteTime(LocalPath.Parse(path));

        void MoveDir(string path, string destination) => MoveDir(LocalPath.Parse(path), LocalPath.Parse(destination));

        void Move(string path, string destination) => Move(LocalPath.Parse(path), LocalPath.Parse(destination));

        void Move(SafeHandle handle, string destination) => Move(handle, LocalPath.Parse(destination));

        void Delete(string path) => Delete(LocalPath.Parse(path));

        void DeleteDir(string path, bool recursive) => DeleteDir(LocalPath.Parse(path), recursive);

        /// <summary>
        /// The result is converted back to a string so callers of the string overloads never see a
        /// LocalPath.
        /// </summary>
        string GetDeconflictingPath(string path) => GetDeconflictingPath(LocalPath.Parse(path)).ToString();

        /// <summary>
        /// Select is lazy, so each path is converted only as the sequence is enumerated.
        /// </summary>
        IEnumerable<string> EnumerateDirectories(string path) => EnumerateDirectories(LocalPath.Parse(path)).Select(p => p.ToString());

        IEnumerable<string> EnumerateFiles(string path) => EnumerateFiles(LocalPath.Parse(path)).Select(p => p.ToString());

        bool HasLinkTarget(string path) => HasLinkTarget(LocalPath.Parse(path));

        bool IsHidden(string path) => IsHidden(LocalPath.Parse(path));

        Task WriteAllBytesAsync(string path, byte[] content, CancellationToken cancellationToken = default)
            => WriteAllBytesAsync(LocalPath.Parse(path), content, cancellationToken);

        Task WriteAllBytesDurablyAsync(string path, byte[] content, CancellationToken cancellationToken = default)
            => WriteAllBytesDurablyAsync(LocalPath.Parse(path), content, cancellationToken);

        void ClearReadOnlyAttribute(string path) => ClearReadOnlyAttribute(LocalPath.Parse(path));

        Task<byte[]> ReadAllBytesAsync(string path, CancellationToken cancellationToken = default) => ReadAllBytesAsync(LocalPath.Parse(path), cancellationToken);

        DirectoryInfo CreateDirectory(string path) => CreateDirectory(LocalPath.Parse(path));

        bool TryGetUsn(string path, out UsnRecord usnRecord) => TryGetUsn(LocalPath.Parse(path), out usnRecord);

        FileId GetFileId(string path) => GetFileId(LocalPath.Parse(path));
        #endregion
    }
}
