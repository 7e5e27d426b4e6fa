/*
 * Wraps one file in the file-structure tree. It checks whether the file exists, renames it on a
 * background task, and decides from the extension whether it is an image. A file has no children,
 * so asking for its contents throws.
 */
using System;
using System.Threading.Tasks;
using Alphaleonis.Win32.Filesystem;
using EvriLix.SharedLib;
using static EvriLix.SharedLib.IO;

namespace EvriLix.FileSystem.Structure
{
    public class File : FileStructureItem
    {
        public File(string path, FileStructureItem parent = null) : base(path, parent)
        {
        }

        public override bool Exists() => IO.FileExists(Path);

        public override System.Collections.Generic.IEnumerable<FileStructureItem> Contents()
        {
            // Files have no children, so this always throws instead of returning an empty
            // sequence.
            throw new InvalidOperationException();
        }

        public override async Task<FileStructureResult> Rename(string newName)
        {
            try
            {
                if (Exists())
                {
                    // The name check is an ordinal, case-sensitive comparison, so a name that
                    // differs only in case still goes through the move.
                    if (Name.Equals(newName))
                    {
                        return FileStructureResult.Ok(this);
                    }

                    // The new path stays in the same directory: only the last segment changes.
                    var newPath = PathCombine(GetDirectoryName(Path), newName);

                    await Task.Run(() => { MoveFile(Path, newPath); });

                    // This instance keeps the old path, so callers must use the File in the
                    // result.
                    return FileStructureResult.Ok(new File(newPath, Parent));
                }

                return FileStructureResult.Fail("File doesn't exist", FileStructureFailureType.DoesNotExist);
            }
            catch (AlreadyExistsException)
            {
                return FileStructureResult.Fail("File with that name already exists",
                    FileStructureFailureType.AlreadyExists);
            }
        }

        public override bool IsImage()
        {
            try
            {
                // For "photo.JPG", Substring(1) drops the dot and the lower-cased "jpg" is checked
                // against the names in ImageFormats. An empty or missing extension makes Substring
                // throw, and the catch turns that into false.
                return Enum.IsDefined(typeof(ImageFormats), GetExtension(Path).Substring(1).ToLower());
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
