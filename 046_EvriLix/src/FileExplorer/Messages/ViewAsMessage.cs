/*
 * Carries the explorer view mode in a public field set by the constructor.
 */
using EvriLix.Data.Enums;

namespace EvriLix.FileExplorer.Messages
{
    public class ViewAsMessage
    {
        public FileExplorerViewMode ViewMode;

        public ViewAsMessage(FileExplorerViewMode viewMode)
        {
            ViewMode = viewMode;
        }
    }
}
