/*
 * Declares builders of IndexFile entries, either from a mount path plus a relative path or from
 * directory and file info. File variants take a default FileStatus and directory variants do not,
 * while a fake entry needs only a full path.
 */
using EvriLix.Data.Enums;
using EvriLix.Data.FileIndex;

namespace EvriLix.FileIndex.Abstract.Internal
{
    public interface IIndexIOHelper
    {
        IndexFile CreateIndexFileForPath(string mountPath, string relativePath, FileStatus defaultStatus);

        IndexFile CreateIndexFileForDirectoryPath(string mountPath, string relativePath);

        IndexFile CreateIndexFileForDirectory(string rootPath, SystemBase.Data.DirectoryInfo directoryInfo);

        IndexFile CreateIndexFileForFilePath(string mountPath, string relativePath, FileStatus defaultStatus);

        IndexFile CreateIndexFileForFile(string rootPath, SystemBase.Data.FileInfo fileInfo, FileStatus defaultStatus);

        IndexFile CreateFakeIndexFileForPath(string fullPath);
    }
}
