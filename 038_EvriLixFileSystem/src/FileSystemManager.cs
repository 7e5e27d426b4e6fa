/*
 * Runs the application's file moves, copies, deletes and cloud syncs as operation objects, and
 * provides path and size helpers for them. Each factory builds an operation, subscribes it to
 * OperationCompleted and stores it in the shared Operations dictionary by Id, so queries like
 * AnyOperations see it until it reports completion and is removed. Import is the only method here
 * that also runs an operation, by awaiting ExecuteAsync. The remaining helpers pick collision-free
 * file and folder names, guard against moving a folder into itself, list folder contents and
 * measure sizes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Analytics;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Data;
using EvriLix.Data.Contracts;
using EvriLix.FileSystem.Interfaces;
using EvriLix.FileSystem.Operations;
using EvriLix.FileSystem.Structure;
using EvriLix.SharedLib;
using Scripting;
using ZetaLongPaths;
using IO = EvriLix.SharedLib.IO;
using Path = Alphaleonis.Win32.Filesystem.Path;
// ReSharper disable InconsistentNaming
// ReSharper disable IdentifierTypo

namespace EvriLix.FileSystem
{
    public static class FileSystemManager
    {
        /// <summary>
        /// Registers an operation: the completion handler is attached before the add, so the
        /// operation is removed from Operations once it raises OperationCompleted. If another
        /// operation with the same Id is already stored, TryAdd keeps the existing entry and the
        /// new one is still returned but not tracked.
        /// </summary>
        private static T AddOperation<T>(T op) where T : FileSystemOperation, IFileSystemOperation
        {
            ((IFileSystemOperation)op).OperationCompleted += OperationCompleted;
            Operations.TryAdd(op.Id, op);

            return op;
        }
        /// <summary>
        /// Registry of operations that have not yet reported completion, keyed by operation Id;
        /// concurrent because operations complete and are queried from different threads.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, FileSystemOperation> Operations = new ConcurrentDictionary<Guid, FileSystemOperation>();

        /// <summary>
        /// Removes the finished operation by the Id carried in the result; an unknown Id is
        /// ignored.
        /// </summary>
        private static void OperationCompleted(object sender, FileSystemOperationResult result)
        {
            FileSystemOperation item;
            Operations.TryRemove(result.OperationId, out item);
        }

        // Move
        public static FileMoveOperation Move(FileStructureItem item, Folder destinationFolder)
        {
            var op = new FileMoveOperation(item, destinationFolder);
            return AddOperation(op);
        }
        public static FileMoveOperation Move(IEnumerable<FileStructureItem> items, Folder destinationFolder)
        {
            var op = new FileMoveOperation(items, destinationFolder);
            return AddOperation(op);
        }

        // Copy
        public static FileCopyOperation Copy(FileStructureItem item, Folder destinationFolder)
        {
            var op = new FileCopyOperation(item, destinationFolder);
            return AddOperation(op);
        }
        public static FileCopyOperation Copy(IEnumerable<FileStructureItem> items, Folder destinationFolder)
        {
            var op = new FileCopyOperation(items, destinationFolder);
            return AddOperation(op);
        }

        // Delete
        public static FileDeleteOperation Delete(FileStructureItem item, bool safeDelete)
        {
            var op = new FileDeleteOperation(item, safeDelete);
            return AddOperation(op);
        }
        public static FileDeleteOperation Delete(IEnumerable<FileStructureItem> items, bool safeDelete)
        {
            var op = new FileDeleteOperation(items, safeDelete);
            return AddOperation(op);
        }
        
        // Sync
        public static FileCloudOperation CloudSync(ILockerContainer lockerContainer)
        {
            var op = new FileCloudOperation(lockerContainer);
            return AddOperation(op);
        }
        
        // All
        public static FileSystemOperation GetOperation(Guid operationGuid)
        {
            return Operations.ContainsKey(operationGuid) ? Operations[operationGuid] : null;
        }

        public static bool AnyOperations()
        {
            return !Operations.IsEmpty;
        }

        /// <summary>
        /// Counts every registered operation whether active or not, skipping only those
        /// implementing IFileCloudOperation.
        /// </summary>
        public static bool AnyOperationsExceptSync()
        {
            return Operations.Values.Any(x => !(x is IFileCloudOperation));
        }

        /// <summary>
        /// Unlike AnyOperationsExceptSync, only operations that report themselves active count
        /// here. Enumerating the ConcurrentDictionary stays valid while operations are added or
        /// removed.
        /// </summary>
        public static bool AnyOperationsOnLocker(string lockerPath)
        {
            foreach (KeyValuePair<Guid, FileSystemOperation> pair in Operations)
            {
                if (pair.Value.IsOperationActive() && pair.Value.IsOperationInLocker(lockerPath))
                {
                    return true;
                }
            }

            return false;
        }

        // Import

        public static async Task Import(FileStructureItem source, Folder destination, bool moving, IFileSystemOperationProgressHandler handler = null)
        {
            // The casts give both branches a common type, since FileMoveOperation and
            // FileCopyOperation differ. The operation is registered by Move or Copy before it
            // runs.
            IFileSystemOperation operation = (moving) ? (IFileSystemOperation)Move(source, destination) : (IFileSystemOperation)Copy(source, destination);
            // Without a handler the operation keeps whatever ProgressHandler it already had.
            if (handler != null)
            {
                operation.ProgressHandler = handler;
            }
            await operation.ExecuteAsync();
        }

        /// <summary>
        /// Appends " (n)" before the extension until the name is free. For example
        /// "C:\a\report.txt" tries "report.txt", then "report (1).txt", "report (2).txt". A name
        /// counts as taken if it exists on disk (unless ignoreLocal) or matches any entry in
        /// virtualFiles ignoring case. With ignoreLocal set and no virtualFiles, the first
        /// candidate is returned unchanged.
        /// </summary>
        public static string ResolveUniquePath(string path, IEnumerable<string> virtualFiles = null, bool ignoreLocal = false)
        {
            string folder = IO.GetDirectoryName(path);
            string fileName = IO.GetFileName(path);
            string extension = IO.GetExtension(fileName);

            string baseName = IO.GetFileNameWithoutExtension(fileName);
            string uniquePath = GetName(baseName);

            int i = 0;
            while ((!ignoreLocal && IO.FileExists(uniquePath)) ||
                   (virtualFiles != null && virtualFiles.Any(vf => vf.EqualsIgnoringCase(uniquePath))))
            {
                i++;
                uniquePath = GetName($"{baseName} ({i})");
            }

            return uniquePath;

            string GetName(string name)
            {
                return IO.PathCombine(folder, name + extension);
            }
        }

        /// <summary>
        /// Same counter scheme for folders, checked with DirectoryExists. When HasExtension is
        /// true, the counter goes on the unextended path and Extended is reapplied, so "Docs"
        /// becomes "Docs (1)" and the extended form keeps its suffix after the counter.
        /// </summary>
        public static string ResolveFolderUniquePath(string path, IEnumerable<string> virtualFiles = null, bool ignoreLocal = false)
        {
            bool hasExtension = LockerContainerPath.HasExtension(path);
            string unextendedPath = LockerContainerPath.Unextended(path);

            int i = 0;
            while ((!ignoreLocal && IO.DirectoryExists(path)) ||
                   (virtualFiles != null && virtualFiles.Any(vf => vf.EqualsIgnoringCase(path))))
            {
                i++;
                path = hasExtension ? LockerContainerPath.Extended($"{unextendedPath} ({i})") : $"{unextendedPath} ({i})";
            }

            return path;
        }

        // make sure the move/import process doesn't try to move a source folder inside itself
        public static bool IsDestinationInsideFolderToMove(FileStructureItem source, Folder destination)
        {
            // Appending the separator stops a sibling with a shared prefix from matching. With
            // source "C:\A", destination "C:\A\B" matches but "C:\AB" does not. The equality test
            // ignores case, while string.Contains compares ordinally.
            return source.Path.EqualsIgnoringCase(destination.Path) || destination.Path.Contains(source.Path + Path.DirectorySeparator);
        }

        // File Info
        public static IEnumerable<ZlpFileInfo> GetFileInfo(FileStructureItem source)
        {
            // For a container, returns every file in all subfolders but no directory entries. For
            // a file, returns just that file.
            var result = new List<ZlpFileInfo>();
            if (source.IsContainer)
            {
                var di = new ZlpDirectoryInfo(source.Path);
                result.AddRange(di.GetFiles(SearchOption.AllDirectories));
            }
            else
            {
                result.Add(new ZlpFileInfo(source.Path));
            }

            return result;
        }

        /// <summary>
        /// Files come first, then directories. Each enumeration runs on the thread pool, one after
        /// the other.
        /// </summary>
        public static async Task<IEnumerable<IZlpFileSystemInfo>> GetContentAsync(FileStructureItem source, SearchOption option)
        {
            var result = new List<IZlpFileSystemInfo>();
            if (source.IsContainer)
            {
                var di = new ZlpDirectoryInfo(source.Path);
                result.AddRange(await Task.Run(() => di.GetFiles(option)));
                result.AddRange(await Task.Run(() => di.GetDirectories(option)));
            }
            else
            {
                result.Add(new ZlpFileInfo(source.Path));
            }

            return result;
        }
        
        /// <summary>
        /// Blocking counterpart of GetContentAsync with the same ordering.
        /// </summary>
        public static IEnumerable<IZlpFileSystemInfo> GetContent(FileStructureItem source, SearchOption option)
        {
            var result = new List<IZlpFileSystemInfo>();
            if (source.IsContainer)
            {
                var di = new ZlpDirectoryInfo(source.Path);
                result.AddRange(di.GetFiles(option));
                result.AddRange(di.GetDirectories(option));
            }
            else
            {
                result.Add(new ZlpFileInfo(source.Path));
            }

            return result;
        }

        public static long GetFileSize(FileStructureItem source)
        {
            // A missing item reports 0 without touching the file system.
            if (!source.Exists())
            {
                return 0;
            }

            return (long)GetFileSize(source.Path, source.IsContainer);
        }

        /// <summary>
        /// Uses the Scripting FileSystemObject, whose folder Size covers the folder's whole
        /// contents. Any exception, such as access denied, also yields 0, so a 0 result cannot tell
        /// an empty item from a failure.
        /// </summary>
        public static ulong GetFileSize(string path, bool isContainer)
        {
            try
            {
                path = IO.AddLongPathPrefix(path);
                var fso = new FileSystemObject();
                
                return !isContainer ? (ulong)fso.GetFile(path).Size : (ulong)fso.GetFolder(path).Size;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Keeps only entries whose Item is a Structure.File, so folders are excluded. ToList
        /// materialises the result once, so the filter does not rerun on later enumeration.
        /// </summary>
        public static IEnumerable<AnalyticsFile> GetFileStatsForGA(IEnumerable<FileSystemOperationItem> items)
        {
            var analyticsFiles = items.Where(fi => fi.Item is Structure.File).Select(fi => new AnalyticsFile(fi.Item.Path, fi.Size)).ToList();

            return analyticsFiles;
        }
    }
}
