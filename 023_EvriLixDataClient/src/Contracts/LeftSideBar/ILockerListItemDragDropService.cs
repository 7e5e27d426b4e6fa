/*
 * Handlers for WPF drag events on a locker list item. Drag-over, enter and leave run
 * synchronously, while the drop returns a Task.
 */
namespace EvriLix.Data.Client.Contracts.LeftSideBar
{
    using System.Threading.Tasks;
    using System.Windows;

    public interface ILockerListItemDragDropService
    {
        void ItemDraggedOver(ILockerListItemViewModel sideBarItem, DragEventArgs e);

        void ItemDragEnter(ILockerListItemViewModel sideBarItem, DragEventArgs e);

        void ItemDragLeave(ILockerListItemViewModel sideBarItem, DragEventArgs e);

        Task ItemDropped(ILockerListItemViewModel sideBarItem, DragEventArgs e);
    }
}
