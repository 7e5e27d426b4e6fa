using Caliburn.Micro;
using EvriLix.FileExplorer.Enums;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Services.DragDropService;

namespace EvriLix.FileExplorer.ViewModels
{
    /// <summary>
    /// One segment of the command bar's path: its text, the folder it opens, and whether it is the
    /// drop target of a drag; an empty path (trash bin, no lockers) opens nothing.
    /// </summary>
    public class BreadCrumbItemViewModel : PropertyChangedBase, IDropTargetItem
    {
        private bool _isDropTarget;

        public BreadCrumbItemViewModel(BreadCrumbType type)
        {
            Type = type;
        }

        public BreadCrumbType Type { get; }

        public string BreadCrumbItemText { get; set; }

        public string BreadCrumbPath { get; set; }

        public bool TruncateLongPath { get; set; }

        public string ItemTag { get; set; }

        public bool IsTailItem { get; set; }

        public bool IsDropTarget
        {
            get => _isDropTarget;
            set => Set(ref _isDropTarget, value);
        }

        /// <summary>
        /// The folder that items dropped on this segment go to.
        /// </summary>
        public FileStructureItem Item => new Folder(BreadCrumbPath);
    }
}
