/*
 * Describes a lockers section: its order number, expanded state, bindable item list and a
 * predicate over items.
 */
namespace EvriLix.Data.Client.Contracts.LeftSideBar
{
    using System;

    using Caliburn.Micro;

    public interface ILockersSectionViewModel
    {
        int OrderNo { get; }

        bool IsExpanded { get; }

        BindableCollection<ILockerListItemViewModel> Lockers { get; }

        Func<ILockerListItemViewModel, bool> ItemsPredicate { get; }
    }
}
