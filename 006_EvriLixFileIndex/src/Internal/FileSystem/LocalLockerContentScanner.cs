/*
 * Walks a locker root folder depth first on a thread-pool task, turning each directory's immediate
 * subfolders and files into Pending index records. These records are handed to the index manager
 * one directory at a time. Directories whose path IsSyncFolder flags are left out of both the
 * listing and the descent. The cancellation token is checked between steps, so a cancelled scan
 * stops at the next checkpoint by throwing OperationCanceledException. Each directory's content is
 * passed to the manager before its subdirectories are scanned, so a parent always reaches the
 * manager ahead of its children.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Extensions;
using EvriLix.Data.FileIndex;
using EvriLix.FileIndex.Abstract;
using EvriLix.FileIndex.Abstract.Internal;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Abstract;
using EvriLix.SystemBase.Data;
using FileInfo = EvriLix.SystemBase.Data.FileInfo;
using DirectoryInfo = EvriLix.SystemBase.Data.DirectoryInfo;

namespace EvriLix.FileIndex.Internal.FileSystem {
    internal class LocalLockerContentScanner: ILocalLockerContentScanner {
        private readonly IFileSystem _fileSystem;
        private readonly IIndexIOHelper _ioHelper;

        public LocalLockerContentScanner(
            IFileSystem fileSystem,
            IIndexIOHelper ioHelper
        ) {
            _fileSystem = fileSystem;
            _ioHelper = ioHelper;
        }

        /// <summary>
        /// The token is also passed to Task.Run, so a token that is already cancelled leaves the
        /// returned task cancelled without starting the scan.
        /// </summary>
        public Task ScanAsync(
            string rootPath,
            ILocalLockerIndexManager indexManager,
            CancellationToken cancellationToken
        ) {
            return Task.Run(
                () => ScanRecursively(
                    rootPath,
                    rootPath,
                    _fileSystem,
                    _ioHelper,
                    indexManager,
                    cancellationToken
                ),
                cancellationToken
            );
        }

        private static async Task ScanRecursively(
            string rootPath,
            string path,
            IFileSystem fileSystem,
            IIndexIOHelper ioHelper,
            ILocalLockerIndexManager indexManager,
            CancellationToken cancellationToken
        ) {
            cancellationToken.ThrowIfCancellationRequested();

            // enumerate directories
            var directories = ListDirectories(fileSystem, path);

            cancellationToken.ThrowIfCancellationRequested();

            // enumerate files
            var files = fileSystem.ListFiles(path);

            cancellationToken.ThrowIfCancellationRequested();

            // concat and map directories and files to IndexFiles
            var indexFiles = ConcatFilesAndFolders(rootPath, ioHelper, directories, files);

            cancellationToken.ThrowIfCancellationRequested();

            // extract and update relative path
            var relativePath = IO.GetRelativePath(rootPath, path);

            // pass changes to index manager
            await indexManager.ProcessLocalFileSystemDirectoryContent(indexFiles, relativePath);

            // launch scan of all subdirectories
            foreach (var directory in directories) {
                // Subdirectories are scanned one after another, each awaited in turn, so only one
                // directory is processed at a time and recursion depth follows the folder nesting
                // depth.
                await ScanRecursively(
                    rootPath,
                    directory.OriginalPath,
                    fileSystem,
                    ioHelper,
                    indexManager,
                    cancellationToken
                );
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static DirectoryInfo[] ListDirectories(IFileSystem fileSystem, string path) {
            return fileSystem
                .ListDirectories(path)
                .Where(d => !d.OriginalPath.IsSyncFolder())
                .ToArray();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static IndexFile[] ConcatFilesAndFolders(
            string rootPath,
            IIndexIOHelper ioHelper,
            DirectoryInfo[] directories,
            FileInfo[] files
        ) {
            // Directories fill the first slots and files follow at offset directories.Length; for
            // example, 2 folders and 3 files give folders at 0–1 and files at 2–4.
            var indexFiles = new IndexFile[directories.Length + files.Length];

            // enumerate directories and map to index models
            for (var i = 0; i < directories.Length; i++) {
                indexFiles[i] = ioHelper.CreateIndexFileForDirectory(rootPath, directories[i]);
                // Folder records get Pending assigned after creation, whereas files receive
                // Pending through the helper's parameter.
                indexFiles[i].Status = EvriLix.Data.Enums.FileStatus.Pending;
            }

            // enumerate files and map to index models
            for (var i = 0; i < files.Length; i++) {
                indexFiles[i + directories.Length] = ioHelper.CreateIndexFileForFile(rootPath, files[i], EvriLix.Data.Enums.FileStatus.Pending);
            }

            return indexFiles;
        }
    }
}
