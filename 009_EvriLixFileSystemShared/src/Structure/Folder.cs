/*
 * A container item: Contents lists the entries on disk and wraps each as a Folder or File whose
 * parent is this folder. A missing folder gives an empty list, and access or security errors
 * become LockerIOException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using EvriLix.Core.Extensions;
using EvriLix.Data.Contracts;
using EvriLix.SystemBase;

namespace EvriLix.FileSystem.Shared.Structure
{
    public class Folder : FileStructureItem, IContainer
    {
        /// <summary>
        /// Case-sensitive suffix test, separate from the IsLocker check below.
        /// </summary>
        public bool HasLockerExtension => Path.EndsWith(".locker");

        public bool IsLocker => Path.IsLocker();

        public Folder(string path, FileStructureItem parent = null) : base(path, parent)
        {
        }

        public override bool Exists() => IO.DirectoryExists(Path);

        public override IEnumerable<FileStructureItem> Contents()
        {
            try
            {
                if(!Exists())
                {
                    return new List<FileStructureItem>();
                }

                // Select is deferred, so items are created only as the caller enumerates, outside
                // this try, and every new enumeration creates new items.
                return IO.GetFileSystemInfo(Path).Select(entry => Create(entry.OriginalPath, this));
            }
            catch(Exception ex) when(ex is UnauthorizedAccessException || ex is SecurityException)
            {
                throw new LockerIOException(ex);
            }
        }

        public bool AnyChildrenItems()
        {
            // Stops after the first entry.
            return Contents().Any();
        }

        public static FileStructureItem Create(string path, FileStructureItem parent = null)
        {
            // An entry is treated as a folder only if both checks pass; otherwise, including for a
            // path that does not exist, it becomes a File.
            if(IO.DirectoryExists(path) && IO.IsFolder(path))
            {
                return new Folder(path, parent);
            }

            return new File(path, parent);
        }
    }
}
