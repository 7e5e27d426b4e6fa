/*
 * Builds IndexFile records from file-system entries, giving each one a path relative to a mount
 * path and a file-or-directory type. CreateFromPath is the entry point for raw paths. It wraps the
 * path in a ZetaLongPaths info object and then calls CreateFromFileSystemInfo against the locker's
 * decrypted path.
 */
using EvriLix.Data.Contracts;
using EvriLix.Data.FileIndex;
using EvriLix.FileIndex.Index.Services;
using EvriLix.SystemBase;
using ZetaLongPaths;

namespace EvriLix.FileIndex.Index.Factories
{
    public class IndexFileFactory : IIndexFileFactory
    {
        private readonly ILockerContainer _lockerContainer;
        private readonly IPathWithinLockerResolver _pathWithinLockerResolver;

        public IndexFileFactory(ILockerContainer lockerContainer, IPathWithinLockerResolver pathWithinLockerResolver)
        {
            _lockerContainer = lockerContainer;
            _pathWithinLockerResolver = pathWithinLockerResolver;
        }

        public IndexFile CreateFromFileSystemInfo(IZlpFileSystemInfo fileSystemInfo, string mountPath)
        {
            // OriginalPath is made relative to mountPath. If mountPath is null or empty, the
            // resolver returns OriginalPath unchanged.
            var relativePath = _pathWithinLockerResolver.GetPathWithinLocker(fileSystemInfo.OriginalPath, mountPath);
            return new IndexFile
            {
                RelativePath = relativePath,
                ItemType = GetFileSystemType(fileSystemInfo)
            };
        }

        public IndexFile CreateFromPath(string path)
        {
            var fileSystemInfo = IO.IsFolder(path)
                ? (IZlpFileSystemInfo) ZlpDirectoryInfo.FromString(path)
                : ZlpFileInfo.FromString(path);
            return CreateFromFileSystemInfo(fileSystemInfo, _lockerContainer.DecryptedPath);
        }

        private IndexItemType GetFileSystemType(IZlpFileSystemInfo item)
        {
            // Any info object that is not a ZlpDirectoryInfo counts as a file.
            return item is ZlpDirectoryInfo ? IndexItemType.Directory : IndexItemType.File;
        }
    }
}
