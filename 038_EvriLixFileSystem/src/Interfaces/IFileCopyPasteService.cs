/*
 * Declares paste, move and copy of items into a destination Folder, along with a check for whether
 * pasting is possible. Only the copy method returns a Result; the paste and move methods return a
 * bare Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.FileSystem.Structure;

namespace EvriLix.FileSystem.Interfaces
{
    public interface IFileCopyPasteService
    {
        bool CanPaste();

        Task PasteFromClipboard(Folder destination);

        Task MoveItemsWithProgress(IEnumerable<FileStructureItem> items, Folder destination);

        Task<Result> CopyItemsWithProgress(IEnumerable<FileStructureItem> items, Folder destination);
    }
}
