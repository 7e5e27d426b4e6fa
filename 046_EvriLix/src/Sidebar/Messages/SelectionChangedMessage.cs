/*
 * Carries a list of file explorer items, a size value and a flag that defaults to false when the
 * constructor omits it; the list reference is stored as given, not copied.
 */
using System.Collections.Generic;
using EvriLix.FileExplorer.ViewModels;

namespace EvriLix.Sidebar.Messages
{
    public class SelectionChangedMessage
    {
        public List<FileExplorerItem> FileExplorerItems { get; set; }
        public long SelectionSize { get; set; }
        public bool ShowFileSize { get; set; }

        public SelectionChangedMessage(
            List<FileExplorerItem> fileExplorerItems, 
            long selectionSize,
            bool showFileSize = false)
        {
            FileExplorerItems = fileExplorerItems;
            SelectionSize = selectionSize;
            ShowFileSize = showFileSize;
        }
    }
}
