/*
 * Describes pasting clipboard contents into a folder and copying or moving items into a folder
 * with progress. CanPaste reports whether a paste is possible now.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.FileSystem.Shared.Structure;

namespace EvriLix.FileSystem.Shared.Interfaces
{
    public interface IFileCopyPasteService
    {
        Task PasteFromClipboard(Structure.Folder destination);

        Task MoveItemsWithProgress(IEnumerable<FileStructureItem> items,
                                   Folder                         destination);

        /// <summary>
        /// Only copying returns a Result; paste and move expose just their Task.
        /// </summary>
        Task<Result> CopyItemsWithProgress(IEnumerable<FileStructureItem> items,
                                           Folder                         destination);

        bool CanPaste();
    }
}
