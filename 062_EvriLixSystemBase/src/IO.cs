using System;
using System.IO;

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

        public static string RemoveLongPathPrefix(string path)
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

        public static void CopyFile(string source, string destination, bool overwrite = false) => File.Copy(source, destination, overwrite);

        public static void DeleteFile(string path) => File.Delete(path);

        public static FileStream Open(string path, FileMode mode, FileAccess access) => File.Open(path, mode, access);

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

        public static System.IO.FileInfo FileInfo(string path) => new System.IO.FileInfo(path);

        public static System.IO.DirectoryInfo DirectoryInfo(string path) => new System.IO.DirectoryInfo(path);

        public static DateTime GetFileModifiedDate(string path) => File.GetLastWriteTime(path);

        public static DateTime GetFileCreationDate(string path) => File.GetCreationTime(path);
    }
}
