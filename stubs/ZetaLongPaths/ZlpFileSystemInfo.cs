// Stand-in for the ZetaLongPaths library (no registry serves it): the file and folder infos that the
// callers use, over System.IO (which takes long paths on .NET). Only the members the callers use.
using System;
using System.IO;
using System.Linq;

namespace ZetaLongPaths
{
    /// <summary>A file or a folder, by the path it was made from.</summary>
    public interface IZlpFileSystemInfo
    {
        /// <summary>The path as it was given.</summary>
        string OriginalPath { get; }

        string FullName { get; }

        string Name { get; }

        bool Exists { get; }
    }

    public class ZlpFileInfo : IZlpFileSystemInfo
    {
        public ZlpFileInfo(string path)
        {
            OriginalPath = path;
        }

        public static ZlpFileInfo FromString(string path) => new ZlpFileInfo(path);

        public string OriginalPath { get; }

        public string FullName => Path.GetFullPath(OriginalPath);

        public string Name => Path.GetFileName(OriginalPath);

        public string NameWithoutExtension => Path.GetFileNameWithoutExtension(OriginalPath);

        public string DirectoryName => Path.GetDirectoryName(FullName);

        public bool Exists => File.Exists(OriginalPath);

        public long Length => new FileInfo(OriginalPath).Length;

        public DateTime CreationTime => File.GetCreationTime(OriginalPath);

        public DateTime LastWriteTime => File.GetLastWriteTime(OriginalPath);

        public void MoveTo(string destinationFilePath, bool overwriteExisting = false) =>
            File.Move(OriginalPath, destinationFilePath, overwriteExisting);

        public override string ToString() => OriginalPath;
    }

    public class ZlpDirectoryInfo : IZlpFileSystemInfo
    {
        public ZlpDirectoryInfo(string path)
        {
            OriginalPath = path;
        }

        public static ZlpDirectoryInfo FromString(string path) => new ZlpDirectoryInfo(path);

        public string OriginalPath { get; }

        public string FullName => Path.TrimEndingDirectorySeparator(Path.GetFullPath(OriginalPath));

        public string Name => Path.GetFileName(FullName);

        public bool Exists => Directory.Exists(OriginalPath);

        /// <summary>The folder that holds this one; null at a root.</summary>
        public ZlpDirectoryInfo Parent
        {
            get
            {
                var parent = Path.GetDirectoryName(FullName);
                return parent == null ? null : new ZlpDirectoryInfo(parent);
            }
        }

        public ZlpFileInfo[] GetFiles() => GetFiles("*", SearchOption.TopDirectoryOnly);

        public ZlpFileInfo[] GetFiles(SearchOption searchOption) => GetFiles("*", searchOption);

        public ZlpFileInfo[] GetFiles(string pattern, SearchOption searchOption) =>
            Directory.GetFiles(OriginalPath, pattern, searchOption).Select(p => new ZlpFileInfo(p)).ToArray();

        public ZlpDirectoryInfo[] GetDirectories() => GetDirectories("*", SearchOption.TopDirectoryOnly);

        public ZlpDirectoryInfo[] GetDirectories(SearchOption searchOption) => GetDirectories("*", searchOption);

        public ZlpDirectoryInfo[] GetDirectories(string pattern, SearchOption searchOption) =>
            Directory.GetDirectories(OriginalPath, pattern, searchOption).Select(p => new ZlpDirectoryInfo(p)).ToArray();

        public void MoveTo(string destinationDirectoryPath) => Directory.Move(OriginalPath, destinationDirectoryPath);

        public override string ToString() => OriginalPath;
    }
}
