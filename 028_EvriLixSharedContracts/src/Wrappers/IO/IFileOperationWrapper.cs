/*
 * Declares a replaceable contract for file-system work: reading, writing, moving, deleting,
 * locking, hashing, and querying metadata and change-journal data. Many operations come in
 * overloads that take either a path or an already-open SafeHandle. A caller can open a handle once
 * with OpenHandle or OpenReadHandle and then run several queries, such as size, id, hash or USN,
 * against that same open file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.Shared.Contracts.Wrappers.IO;

public interface IFileOperationWrapper
{
    FileAttributesEx GetAttributes(string path);
    FileAttributesEx GetAttributes(SafeHandle handle);
    bool FileExists(string path);
    bool DirectoryExists(string path);
    bool ValidItemExists(string path);
    Stream OpenReadShared(string path);
    Stream OpenReadShared(SafeHandle handle);
    SafeHandle OpenReadHandle(string path, FileShare fileShare);
    /// <summary>
    /// By default the handle lets other openers read, write and delete the file at the same time,
    /// and the access level is the default value of DesiredAccess.
    /// </summary>
    SafeHandle OpenHandle(string path, DesiredAccess access = default,
        FileShare fileShare = FileShare.Read | FileShare.Write | FileShare.Delete, bool isAsync = false);
    /// <summary>
    /// Opens a file by its FileId relative to an open drive handle instead of by path.
    /// </summary>
    SafeHandle OpenHandle(SafeHandle driveHandle, FileId fileId,
        DesiredAccess access = default, FileShare fileShare = FileShare.Read | FileShare.Write | FileShare.Delete,
        bool isAsync = false);
    /// <summary>
    /// The lock is handed back as an IDisposable that the caller owns; the keepOpen overloads let
    /// the caller choose whether the underlying handle or stream should stay open.
    /// </summary>
    IDisposable LockExclusive(SafeHandle handle);
    IDisposable LockExclusive(SafeHandle handle, bool keepOpen);
    IDisposable LockExclusive(Stream stream, bool keepOpen = false);
    Stream OpenRead(string path);
    Stream Create(string path);
    Task<string> GetHashAsync(string path, CancellationToken cancellationToken = default);
    Task<string> GetHashAsync(Stream stream, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the path and stream overloads, which return a string, the handle overload returns the
    /// raw hash bytes.
    /// </summary>
    Task<byte[]> GetHashAsync(SafeHandle handle, CancellationToken cancellationToken = default);
    long GetFileSize(string path);
    long GetFileSize(SafeHandle handle);
    WrappedFileInfo GetFileInfo(string path);
    DateTimeOffset GetLastWriteTime(string path);
    void MoveDir(string path, string destination);
    void Move(string path, string destination);
    void Move(SafeHandle handle, string destination);
    void Delete(string path);
    void Delete(SafeHandle handle);
    void DeleteDir(string path, bool recursive);
    string GetDeconflictingPath(string path);
    IEnumerable<string> EnumerateDirectories(string path);
    IEnumerable<string> EnumerateFiles(string path);
    bool HasLinkTarget(string path);
    bool HasLinkTarget(SafeHandle handle);
    bool IsHidden(string path);
    Task WriteAllBytesAsync(string path, byte[] content, CancellationToken cancellationToken = default);
    void ClearReadOnlyAttribute(string path);
    Task<byte[]> ReadAllBytesAsync(string path, CancellationToken cancellationToken = default);
    DirectoryInfo CreateDirectory(string path);
    UsnRecord GetUsn(SafeHandle handle);
    /// <summary>
    /// This is the non-throwing path form of GetUsn, reporting success through its return value.
    /// </summary>
    bool TryGetUsn(string path, out UsnRecord usnRecord);
    string GetFilePathByHandle(SafeHandle handle);
    FileId GetFileId(SafeHandle handle);
    FileId GetFileId(string path);
    FileHandleInfo GetHandleInfo(SafeHandle handle);
    /// <summary>
    /// Takes a SafeHandleReference to the drive, not a plain SafeHandle.
    /// </summary>
    ulong GetCurrentJournalId(SafeHandleReference driveHandleReference);
}
