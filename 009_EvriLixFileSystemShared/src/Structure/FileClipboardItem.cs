/*
 * Holds a file structure item together with the FileCopyMoveAction chosen for it, as public
 * fields.
 */
using EvriLix.Data.Enums;

namespace EvriLix.FileSystem.Shared.Structure
{
    public class FileClipboardItem
    {
        public FileStructureItem File;
        public FileCopyMoveAction Action;

        public FileClipboardItem(FileStructureItem file, FileCopyMoveAction action)
        {
            File = file;
            Action = action;
        }
    }
}
