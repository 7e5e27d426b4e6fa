using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Alphaleonis.Win32.Filesystem;
using ZetaLongPaths;
using Directory = System.IO.Directory;
using File = System.IO.File;
using FileAttributes = System.IO.FileAttributes;
using FileInfo = System.IO.FileInfo;
using Path = System.IO.Path;

namespace EvriLix.SystemBase
{
    /// <summary>
    /// The file and path helpers that the parts call as <c>IO.X</c>. Paths may carry the long-path
    /// prefix (<c>\\?\</c>); the calls take them as they are.
    /// </summary>
    public static class IO
    {
        private const string LongPathPrefix = @"\\?\";
        private const string LongUncPathPrefix = @"\\?\UNC\";

        public static string PathCombine(params string[] paths) => Path.Combine(paths);

        public static bool DirectoryExists(string path) => Directory.Exists(path);

        public static bool FileExists(string path) => File.Exists(path);

        public static bool IsFolder(string path) => Directory.Exists(path);

        /// <summary>
        /// True when the folder holds no file and no folder.
        /// </summary>
        public static bool DirectoryIsEmpty(string path) => !Directory.EnumerateFileSystemEntries(path).GetEnumerator().MoveNext();

        public static string GetDirectoryName(string path) => Path.GetDirectoryName(path);

        /// <summary>
        /// The folder that holds the path; empty for a path of one segment.
        /// </summary>
        public static string GetParent(string path) => Path.GetDirectoryName(path);

        /// <inheritdoc cref="GetParent"/>
        public static string GetParentPath(string path) => Path.GetDirectoryName(path);

        public static string GetFileName(string path) => Path.GetFileName(path);

        /// <summary>
        /// The name with its extension; throws <see cref="ArgumentException"/> for a path that is not one.
        /// </summary>
        public static string GetFullFileName(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                throw new ArgumentException($"Invalid path: '{path}'", nameof(path));
            }

            return Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        }

        public static string GetFileNameWithoutExtension(string path) => Path.GetFileNameWithoutExtension(path);

        public static string GetExtension(string path) => Path.GetExtension(path);

        public static string GetRelativePath(string relativeTo, string path) => Path.GetRelativePath(relativeTo, path);

        public static string AddLongPathPrefix(string path)
        {
            if (string.IsNullOrEmpty(path) || path.StartsWith(LongPathPrefix, StringComparison.Ordinal))
            {
                return path;
            }

            return path.StartsWith(@"\\", StringComparison.Ordinal)
                ? LongUncPathPrefix + path.Substring(2)
                : LongPathPrefix + path;
        }

        public static string RemoveLongPathPrefix(this string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            if (path.StartsWith(LongUncPathPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return @"\\" + path.Substring(LongUncPathPrefix.Length);
            }

            return path.StartsWith(LongPathPrefix, StringComparison.Ordinal) ? path.Substring(LongPathPrefix.Length) : path;
        }

        public static void CreateDirectory(string path) => Directory.CreateDirectory(path);

        /// <summary>
        /// Deletes the folder, with all it holds unless <paramref name="recursive"/> is false.
        /// </summary>
        public static void DeleteDirectory(string path, bool recursive = true) => Directory.Delete(path, recursive);

        public static void MoveDirectory(string source, string destination) => Directory.Move(source, destination);

        public static void MoveFile(string source, string destination) => File.Move(source, destination);

        /// <summary>
        /// Moves the directory, as a copy and delete where it goes to another volume, reporting the bytes moved to
        /// <paramref name="progress"/>.
        /// </summary>
        public static void MoveDirectoryCopyAllowed(string source, string destination, CopyMoveProgressRoutine progress) =>
            Alphaleonis.Win32.Filesystem.Directory.Move(source, destination, MoveOptions.CopyAllowed, progress, null);

        public static void CopyFile(string source, string destination, bool overwrite = false) => File.Copy(source, destination, overwrite);

        public static void DeleteFile(string path) => File.Delete(path);

        public static FileStream Open(string path, FileMode mode = FileMode.Open, FileAccess fileAccess = FileAccess.ReadWrite) => File.Open(path, mode, fileAccess);

        /// <summary>
        /// Creates the file, or empties it when it exists.
        /// </summary>
        public static FileStream Create(string path) => File.Create(path);

        /// <summary>
        /// True when the file can be opened for reading now, i.e. no other process holds it locked.
        /// </summary>
        public static bool IsFileReadable(string path)
        {
            try
            {
                using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return true;
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public static string ReadAllText(string path) => File.ReadAllText(path);

        public static FileAttributes GetAttributes(string path) => File.GetAttributes(path);

        public static void SetAttributes(string path, FileAttributes attributes) => File.SetAttributes(path, attributes);

        public static ZlpFileInfo FileInfo(string path) => new ZlpFileInfo(path);

        public static ZlpDirectoryInfo DirectoryInfo(string path) => new ZlpDirectoryInfo(path);

        public static DateTime GetFileModifiedDate(string path) => File.GetLastWriteTime(path);

        public static DateTime GetFileCreationDate(string path) => File.GetCreationTime(path);

        /// <summary>
        /// The files in the folder (no subfolders).
        /// </summary>
        public static ZlpFileInfo[] GetFiles(string path) => new ZlpDirectoryInfo(path).GetFiles();

        public static ZlpFileInfo[] GetFiles(string path, string pattern, SearchOption searchOption) =>
            new ZlpDirectoryInfo(path).GetFiles(pattern, searchOption);

        public static ZlpDirectoryInfo[] GetDirectories(string path, string pattern, SearchOption searchOption) =>
            new ZlpDirectoryInfo(path).GetDirectories(pattern, searchOption);

        /// <summary>
        /// The files of the folder, then its subfolders (one level).
        /// </summary>
        public static IEnumerable<IZlpFileSystemInfo> GetFileSystemInfo(string path)
        {
            var folder = new ZlpDirectoryInfo(path);
            return folder.GetFiles().Cast<IZlpFileSystemInfo>().Concat(folder.GetDirectories());
        }

        /// <summary>
        /// Deletes the file; a <paramref name="secure"/> delete first overwrites its content with zeros.
        /// </summary>
        public static void DeleteFile(string path, bool secure)
        {
            if (secure && File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.None))
                {
                    var zeros = new byte[CopyBufferSize];
                    for (long left = stream.Length; left > 0; left -= zeros.Length)
                    {
                        stream.Write(zeros, 0, (int)Math.Min(zeros.Length, left));
                    }

                    stream.Flush(true);
                }
            }

            File.Delete(path);
        }

        private const int CopyBufferSize = 1024 * 1024;

        /// <summary>
        /// Copies the file in chunks, reporting each to <paramref name="progress"/> (with the token as its
        /// user data); a Cancel or Stop answer, or the token, stops the copy and removes the partial file.
        /// </summary>
        public static void CopyFile(string source, string destination, CopyMoveProgressRoutine progress, CancellationToken token)
        {
            var completed = false;
            try
            {
                using (var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var output = new FileStream(destination, FileMode.CreateNew, FileAccess.Write))
                {
                    long total = input.Length;
                    long copied = 0;
                    var buffer = new byte[CopyBufferSize];
                    var reason = CopyMoveProgressCallbackReason.StreamSwitch;
                    int read;
                    do
                    {
                        token.ThrowIfCancellationRequested();
                        read = input.Read(buffer, 0, buffer.Length);
                        output.Write(buffer, 0, read);
                        copied += read;
                        var answer = progress?.Invoke(total, copied, total, copied, 1, reason, token) ?? CopyMoveProgressResult.Continue;
                        if (answer == CopyMoveProgressResult.Cancel || answer == CopyMoveProgressResult.Stop)
                        {
                            throw new OperationCanceledException(token);
                        }

                        reason = CopyMoveProgressCallbackReason.ChunkFinished;
                    }
                    while (read > 0);
                }

                File.SetLastWriteTimeUtc(destination, File.GetLastWriteTimeUtc(source));
                completed = true;
            }
            finally
            {
                if (!completed && File.Exists(destination))
                {
                    File.Delete(destination);
                }
            }
        }

        /// <summary>
        /// Moves the file and reports it done to <paramref name="progress"/>.
        /// </summary>
        public static void MoveFile(string source, string destination, CopyMoveProgressRoutine progress, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            long size = new FileInfo(source).Length;
            File.Move(source, destination);
            progress?.Invoke(size, size, size, size, 1, CopyMoveProgressCallbackReason.ChunkFinished, token);
        }

        /// <summary>
        /// Copies the file, then deletes the source securely.
        /// </summary>
        public static void MoveFileAsCopyDelete(string source, string destination, CopyMoveProgressRoutine progress, CancellationToken token)
        {
            CopyFile(source, destination, progress, token);
            DeleteFile(source, true);
        }
    }
}
