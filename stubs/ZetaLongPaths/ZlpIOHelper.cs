// Stand-in for the ZetaLongPaths library (no registry serves it): its static file helpers that the
// callers use, over System.IO. Only the members the callers use.
using System.IO;

namespace ZetaLongPaths
{
    public static class ZlpIOHelper
    {
        public static bool FileExists(string filePath) => File.Exists(filePath);

        public static bool DirectoryExists(string directoryPath) => Directory.Exists(directoryPath);

        public static Native.FileAttributes GetFileAttributes(string path) => (Native.FileAttributes)File.GetAttributes(path);

        public static ZlpFileInfo[] GetFiles(string directoryPath, SearchOption searchOption) =>
            new ZlpDirectoryInfo(directoryPath).GetFiles(searchOption);

        public static ZlpFileInfo[] GetFiles(string directoryPath, string pattern, SearchOption searchOption) =>
            new ZlpDirectoryInfo(directoryPath).GetFiles(pattern, searchOption);

        public static ZlpDirectoryInfo[] GetDirectories(string directoryPath, SearchOption searchOption) =>
            new ZlpDirectoryInfo(directoryPath).GetDirectories(searchOption);

        public static ZlpDirectoryInfo[] GetDirectories(string directoryPath, string pattern, SearchOption searchOption) =>
            new ZlpDirectoryInfo(directoryPath).GetDirectories(pattern, searchOption);
    }
}

namespace ZetaLongPaths.Native
{
    /// <summary>The Win32 file attribute flags, as <see cref="ZlpIOHelper.GetFileAttributes"/> gives them.</summary>
    [System.Flags]
    public enum FileAttributes
    {
        ReadOnly = 0x1,
        Hidden = 0x2,
        System = 0x4,
        Directory = 0x10,
        Archive = 0x20,
        Normal = 0x80,
        Temporary = 0x100,
        ReparsePoint = 0x400,
        Compressed = 0x800,
        Offline = 0x1000,
        Encrypted = 0x4000,
    }
}
