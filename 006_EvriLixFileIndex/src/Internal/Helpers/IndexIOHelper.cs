/*
 * Builds IndexFile records for local files and folders in two ways. One takes a mount path and
 * relative path and reads the item's info through the injected file system. The other takes info
 * already read plus a root path, from which the relative path is derived. Every public creator
 * funnels into two private builders. Folders get their last write time; files also get their size
 * and the supplied status. Every record built here except the fake one has CloudId set to
 * Guid.Empty.
 */
using EvriLix.FileIndex.Abstract.Internal;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Enums;
using EvriLix.SystemBase.Abstract;
using System;
using System.Runtime.CompilerServices;
using EvriLix.SystemBase.Data;
using DirectoryInfo = EvriLix.SystemBase.Data.DirectoryInfo;
using FileInfo = EvriLix.SystemBase.Data.FileInfo;
using Path = Alphaleonis.Win32.Filesystem.Path;
using static EvriLix.SystemBase.IO;

namespace EvriLix.FileIndex.Internal.Helpers
{
    /// <summary>
    /// Helper class to contain creation of IndexFiles out of System IO entities.
    /// </summary>
    internal class IndexIOHelper : IIndexIOHelper
    {
        /// <summary>
        /// All file and directory info lookups go through this file system, so tests or other
        /// backends can supply their own.
        /// </summary>
        private readonly IFileSystem _fileSystem;

        public IndexIOHelper(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        public IndexFile CreateIndexFileForPath(string mountPath, string relativePath, FileStatus defaultStatus)
        {
            string fullPath = Path.Combine(mountPath, relativePath);
            // The folder check on the combined full path picks the builder; defaultStatus is
            // ignored when the path is a folder.
            return !IsFolder(fullPath)
                ? InternalCreateIndexFileForFilePath(relativePath, fullPath, _fileSystem, defaultStatus)
                : InternalCreateIndexFileForDirectoryPath(relativePath, fullPath, _fileSystem);
        }

        /// <summary>
        /// Skips the folder check and always builds a folder record, even if the path names a file.
        /// </summary>
        public IndexFile CreateIndexFileForDirectoryPath(string mountPath, string relativePath)
        {
            string fullPath = Path.Combine(mountPath, relativePath);
            return InternalCreateIndexFileForDirectoryPath(relativePath, fullPath, _fileSystem);
        }

        /// <summary>
        /// Skips the folder check and always reads file info, so the caller must know the path
        /// names a file.
        /// </summary>
        public IndexFile CreateIndexFileForFilePath(string mountPath, string relativePath, FileStatus defaultStatus)
        {
            string fullPath = Path.Combine(mountPath, relativePath);
            return InternalCreateIndexFileForFilePath(relativePath, fullPath, _fileSystem, defaultStatus);
        }

        public IndexFile CreateIndexFileForDirectory(string rootPath, DirectoryInfo directoryInfo)
        {
            // The stored RelativePath is derived from rootPath and the info's OriginalPath, not
            // taken from the caller.
            return InternalCreateIndexFileForDirectory(GetRelativePath(rootPath, directoryInfo.OriginalPath), directoryInfo);
        }

        public IndexFile CreateIndexFileForFile(string rootPath, FileInfo fileInfo, FileStatus defaultStatus)
        {
            return InternalCreateIndexFileForFile(GetRelativePath(rootPath, fileInfo.OriginalPath), fileInfo, defaultStatus);
        }

        /// <summary>
        /// Touches no file system. Only RelativePath is set, and it holds the path exactly as
        /// given; type, date, size, status and cloud id keep their defaults.
        /// </summary>
        public IndexFile CreateFakeIndexFileForPath(string fullPath)
        {
            return new IndexFile
            {
                RelativePath = fullPath
            };
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static IndexFile InternalCreateIndexFileForDirectoryPath(string relativePath, string fullPath, IFileSystem fileSystem)
        {
            var directoryInfo = fileSystem.GetDirectoryInfo(fullPath);
            return InternalCreateIndexFileForDirectory(relativePath, directoryInfo);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static IndexFile InternalCreateIndexFileForDirectory(string relativePath, DirectoryInfo directoryInfo)
        {
            // Folder records leave SizeInBytes and Status at their defaults; folder sizes are not
            // read from disk here.
            return new IndexFile
            {
                ItemType = IndexItemType.Folder,
                CloudId = Guid.Empty,
                RelativePath = relativePath,
                DateModified = directoryInfo.LastWriteTime
            };
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static IndexFile InternalCreateIndexFileForFilePath(string relativePath, string fullPath, IFileSystem fileSystem, FileStatus status)
        {
            var fileInfo = fileSystem.GetFileInfo(fullPath);
            return InternalCreateIndexFileForFile(relativePath, fileInfo, status);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static IndexFile InternalCreateIndexFileForFile(string relativePath, FileInfo fileInfo, FileStatus status)
        {
            // The status comes from the caller, because the file info read from disk carries none.
            return new IndexFile
            {
                ItemType = IndexItemType.File,
                CloudId = Guid.Empty,
                RelativePath = relativePath,
                DateModified = fileInfo.LastWriteTime,
                SizeInBytes = fileInfo.Size,
                Status = status
            };
        }
    }
}
