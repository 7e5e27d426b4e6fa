using DirectoryInfo = EvriLix.SystemBase.Data.DirectoryInfo;
using FileInfo = EvriLix.SystemBase.Data.FileInfo;

namespace EvriLix.SystemBase.Abstract
{
    /// <summary>
    /// The file system as the file index and the explorer read it; paths may be long.
    /// </summary>
    public interface IFileSystem
    {
        bool FileExists(string path);

        bool PathExists(string path);

        void CreateDirectory(string path);

        string PathCombineWithLongPath(params string[] paths);

        /// <summary>
        /// False only for a path inside the given volume while the volume is not mounted.
        /// </summary>
        bool IsFilePathValidForItsVolume(string filePath, string volumePath);

        FileInfo GetFileInfo(string path);

        DirectoryInfo GetDirectoryInfo(string path);

        FileInfo[] ListFiles(string path);

        DirectoryInfo[] ListDirectories(string path);
    }
}
