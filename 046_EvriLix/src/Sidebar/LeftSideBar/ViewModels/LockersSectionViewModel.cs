using System;
using System.Collections.Specialized;
using System.Linq;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.LeftSideBar;
using EvriLix.Data.Client.Enums;

namespace EvriLix.Sidebar.LeftSideBar.ViewModels
{
    /// <summary>
    /// A section of the left side bar's locker list: it shows, in the manager's order, the items
    /// that its predicate takes, and follows the manager's list as it changes.
    /// </summary>
    public abstract class LockersSectionViewModel : Screen
    {
        private bool _isExpanded;

        protected ILockerListItemsManager LockerListItemsManager { get; }

        public abstract int OrderNo { get; }

        public abstract Func<ILockerListItemViewModel, bool> ItemsPredicate { get; }

        public abstract LockersSectionType SectionType { get; }

        public virtual bool IsExpanded
        {
            get => _isExpanded;
            set => Set(ref _isExpanded, value);
        }

        public BindableCollection<ILockerListItemViewModel> Lockers { get; } = new BindableCollection<ILockerListItemViewModel>();

        protected LockersSectionViewModel(ILockerListItemsManager lockerListItemsManager)
        {
            LockerListItemsManager = lockerListItemsManager;
            LockerListItemsManager.Items.CollectionChanged += OnItemsChanged;
            FillLockers();
        }

        protected virtual void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            FillLockers();
        }

        private void FillLockers()
        {
            Lockers.Clear();
            Lockers.AddRange(LockerListItemsManager.Items.Where(ItemsPredicate).ToList());
        }
    }
}
