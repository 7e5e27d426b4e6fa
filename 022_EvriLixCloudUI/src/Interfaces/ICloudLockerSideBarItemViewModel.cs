/*
 * Declares what a cloud locker's left side bar entry exposes: read-only sync progress and status,
 * WPF drag-and-drop handlers with an asynchronous drop, rename cancel and commit, and a status
 * display triggered by a mouse button.
 */
using System.Threading.Tasks;
using System.Windows;
using Input = System.Windows.Input;

using Caliburn.Micro;

using EvriLix.Data.Client.Messages;
using EvriLix.Data.Enums;
using EvriLix.UIControls.ViewModels.LeftSideBar;

namespace EvriLix.CloudUI.Interfaces
{
    public interface ICloudLockerSideBarItemViewModel
    {
        double SyncProgress { get; }
        LockerStatus SyncStatus { get; }
        void ItemDraggedOver(object sender, DragEventArgs e);
        void ItemDragEnter(object sender, DragEventArgs e);
        void ItemDragLeave(object sender, DragEventArgs e);
        Task ItemDropped(object sender, DragEventArgs e);
        void CancelRename();
        Task Rename(object sender, RoutedEventArgs e);
        Task ShowStatus(object sender, Input.MouseButtonEventArgs e);
    }
}
