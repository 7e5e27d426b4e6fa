/*
 * Pairs a file-structure item with the copy-or-move action to apply to it when pasted.
 */
using EvriLix.Services;

namespace EvriLix.FileSystem.Structure
{
    public class FileClipboardItem
    {
        public FileStructureItem File;
        public FileClipboardService.FileCopyMoveAction Action;

        public FileClipboardItem(FileStructureItem file, FileClipboardService.FileCopyMoveAction action)
        {
            File = file;
            Action = action;
        }
    }
}
