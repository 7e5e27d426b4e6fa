/*
 * Exposes a bindable collection of locker list item view models plus a state-clearing call.
 */
namespace EvriLix.Data.Client.Contracts
{
    using Caliburn.Micro;

    using EvriLix.Data.Client.Contracts.LeftSideBar;

    public interface ILockerListItemsManager
    {
        BindableCollection<ILockerListItemViewModel> Items { get; }

        void ClearState();
    }
}
