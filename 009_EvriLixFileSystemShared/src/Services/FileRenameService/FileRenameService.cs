/*
 * Renames a file or folder by moving it to a new name inside its current parent directory, running
 * the blocking move on the thread pool. Rename dispatches on the runtime type. Each specific
 * method first checks that the item exists, returns the item unchanged when the name already
 * matches, and turns the filesystem library's already-exists exception into an AlreadyExists
 * failure. Any other exception propagates to the caller.
 */
using EvriLix.FileSystem.Shared.Structure;
using File = EvriLix.FileSystem.Shared.Structure.File;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;
using System;
using System.Threading.Tasks;

namespace EvriLix.FileSystem.Shared.Services.FileRenameService
{
    [AppScope(Scope.Global, shouldLog: true)]
    public class FileRenameService : IFileRenameService
    {
        public Task<FileStructureResult> Rename(FileStructureItem item, string newName)
        {
            // Null does not match either type pattern, so a null item also falls through to the
            // throwing arm.
            return item switch
            {
                Folder folder => RenameFolder(folder, newName),
                File file => RenameFile(file, newName),
                _ => throw new ArgumentOutOfRangeException("Item for rename must be either file or folder.")
            };
        }

        public async Task<FileStructureResult> RenameFolder(Folder folder, string newName)
        {
            try
            {
                if (!folder.Exists())
                {
                    return FileStructureResult.Fail("Folder doesn't exist", FileStructureFailureType.DoesNotExist);
                }

                // string.Equals is ordinal and case-sensitive, so renaming Docs to docs is not
                // treated as unchanged and goes on to the move.
                if (folder.Name.Equals(newName))
                {
                    return FileStructureResult.Ok(folder);
                }

                // Example: a folder at C:\a\old with newName new moves to C:\a\new, and the new
                // Folder keeps the original Parent.
                var newPath = IO.PathCombine(IO.GetDirectoryName(folder.Path)!, newName);
                await Task.Run(() =>
                {
                    IO.MoveDirectory(folder.Path, newPath);
                });

                // A new Folder is returned for the new path; the passed-in object is not updated
                // here.
                return FileStructureResult.Ok(new Folder(newPath, folder.Parent));
            }
            catch (Alphaleonis.Win32.Filesystem.AlreadyExistsException)
            {
                return FileStructureResult.Fail("Folder with that name already exists", FileStructureFailureType.AlreadyExists);
            }
        }

        public async Task<FileStructureResult> RenameFile(File file, string newName)
        {
            try
            {
                if (!file.Exists())
                {
                    return FileStructureResult.Fail("File doesn't exist", FileStructureFailureType.DoesNotExist);
                }

                if (file.Name.Equals(newName))
                {
                    return FileStructureResult.Ok(file);
                }

                // newName replaces the whole last segment, extension included: renaming a.txt to b
                // yields a file named b with no .txt.
                var newPath = IO.PathCombine(IO.GetDirectoryName(file.Path)!, newName);
                await Task.Run(() =>
                {
                    IO.MoveFile(file.Path, newPath);
                });

                return FileStructureResult.Ok(new File(newPath, file.Parent));
            }
            catch (Alphaleonis.Win32.Filesystem.AlreadyExistsException)
            {
                return FileStructureResult.Fail("File with that name already exists", FileStructureFailureType.AlreadyExists);
            }
        }
    }
}
