/*
 * View model for one locker list entry. It wraps a settable Locker and name, keeps rename state in
 * NewName and IsRenaming, and holds drop-target and context-menu state. It also has an
 * asynchronous selection check returning bool and a key handler.
 */
namespace EvriLix.Data.Client.Contracts.LeftSideBar
{
    using System.Threading.Tasks;
    using System.Windows.Input;

    using Caliburn.Micro;

    using EvriLix.Data.Client.Contracts.MenuItems;
    using EvriLix.Data.Client.Enums;
    using EvriLix.Data.Lockers;

    public interface ILockerListItemViewModel
    {
        LockerListItemType Type { get; }

        BindableCollection<IMenuItem> ContextMenuItems { get; set; }

        Locker Value { get; set; }

        string Name { get; set; }

        bool IsDropTarget { get; set; }

        string NewName { get; set; }

        bool IsRenaming { get; set; }

        Task<bool> ValidateSelection();

        void OnKeyboardKeyClicked(KeyEventArgs e);
    }
}
