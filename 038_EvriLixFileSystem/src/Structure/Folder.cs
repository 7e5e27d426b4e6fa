/*
 * Wraps one directory in the file-structure tree. Contents lists the directory's entries, turning
 * each into a File or a Folder through Create with this folder as its parent. Rename moves the
 * directory to a new name beside it and returns a new Folder. Access-denied and security errors
 * from listing are rethrown as LockerIOException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Alphaleonis.Win32.Filesystem;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.SharedLib;
using static EvriLix.SharedLib.IO;

namespace EvriLix.FileSystem.Structure
{
    public class Folder : FileStructureItem, IContainer
    {
        /// <summary>
        /// This only checks the literal ".locker" suffix, case-sensitively, unlike IsLocker.
        /// </summary>
        public bool HasLockerExtension => Path.EndsWith(".locker");
        public bool IsLocker => Path.IsLocker();

        public Folder(string path, FileStructureItem parent = null) : base(path, parent)
        {
        }

        public override bool Exists() => DirectoryExists(Path);

        public override async Task<FileStructureResult> Rename(string newName)
        {
            try
            {
                if (Exists())
                {
                    if (Name.Equals(newName))
                    {
                        return FileStructureResult.Ok(this);
                    }

                    var newPath = PathCombine(GetDirectoryName(Path), newName);

                    await Task.Run(() => { MoveDirectory(Path, newPath); });

                    // The result holds a new Folder for the new path, while this instance still
                    // points at the old one.
                    return FileStructureResult.Ok(new Folder(newPath, Parent));
                }

                return FileStructureResult.Fail("Folder doesn't exist", FileStructureFailureType.DoesNotExist);
            }
            catch (AlreadyExistsException)
            {
                return FileStructureResult.Fail("Folder with that name already exists",
                    FileStructureFailureType.AlreadyExists);
            }
        }

        public override IEnumerable<FileStructureItem> Contents()
        {
            try
            {
                // The select is deferred, so Create runs for each entry only when the caller
                // enumerates, and each enumeration builds new item objects. A folder that does not
                // exist yields an empty list instead of an error.
                return Exists() ? from entry in GetFileSystemInfo(Path) select Create(entry.OriginalPath, this) :
                    new List<FileStructureItem>();
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is SecurityException)
            {
                // The original exception is kept inside the LockerIOException.
                throw new LockerIOException(ex);
            }
            
        }

        public bool AnyChildrenItems()
        {
            // Any stops at the first entry, but it still runs the existence check and the listing.
            return Contents().Any();
        }

        public static FileStructureItem Create(string path, FileStructureItem parent = null)
        {
            // Any path for which IsFolder returns false becomes a File.
            return IsFolder(path) ? new Folder(path, parent) : (FileStructureItem) new File(path, parent);
        }

        /// <summary>
        /// Folders never count as images.
        /// </summary>
        public override bool IsImage() => false;
    }
}
