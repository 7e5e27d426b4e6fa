using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Caliburn.Micro;
using EvriLix.Core.Extensions;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.LeftSideBar;
using EvriLix.Data.Client.Contracts.MenuItems;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Lockers;

namespace EvriLix.UIControls.ViewModels.LeftSideBar
{
    /// <summary>
    /// Base of the left sidebar's locker entries. Value follows the locker manager's updates of this locker
    /// (each calls OnLockerUpdate); the entry and its context menu entries are subscribed to the event aggregator.
    /// </summary>
    public abstract class LockerListItemViewModel : Screen, ILockerListItemViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private BindableCollection<IMenuItem> _contextMenuItems = new BindableCollection<IMenuItem>();
        private Locker _value;
        private string _name;
        private bool _isDropTarget;
        private string _newName;
        private bool _isRenaming;

        protected LockerListItemViewModel(IEventAggregator eventAggregator, IMainAppLockerManager lockerManager, Locker locker)
        {
            _eventAggregator = eventAggregator;
            _value = locker;
            _name = locker.NameUnextended();
            lockerManager.LockerUpdated += OnLockerUpdated;
            _eventAggregator.SubscribeOnUIThread(this);
        }

        public abstract LockerListItemType Type { get; }

        public BindableCollection<IMenuItem> ContextMenuItems
        {
            get => _contextMenuItems;
            set => Set(ref _contextMenuItems, value);
        }

        public Locker Value
        {
            get => _value;
            set
            {
                Set(ref _value, value);
                Name = value.NameUnextended();
                OnLockerUpdate();
                foreach (var menuItem in ContextMenuItems.OfType<LockerListMenuItemViewModel>())
                {
                    menuItem.OnOwnerLockerUpdated();
                }
            }
        }

        public string Name
        {
            get => _name;
            set => Set(ref _name, value);
        }

        public bool IsDropTarget
        {
            get => _isDropTarget;
            set => Set(ref _isDropTarget, value);
        }

        public string NewName
        {
            get => _newName;
            set => Set(ref _newName, value);
        }

        public bool IsRenaming
        {
            get => _isRenaming;
            set => Set(ref _isRenaming, value);
        }

        public virtual Task<bool> ValidateSelection()
        {
            return Task.FromResult(true);
        }

        public virtual void OnKeyboardKeyClicked(KeyEventArgs e)
        {
        }

        protected abstract void OnLockerUpdate();

        /// <summary>
        /// Fills the context menu with the entries in OrderNo order, each owned by this entry and subscribed to
        /// the messages it handles.
        /// </summary>
        protected void SetupContextMenu<T>(IEnumerable<T> menuItems) where T : IMenuItem
        {
            foreach (var menuItem in menuItems.OrderBy(i => i.OrderNo))
            {
                if (menuItem is LockerListMenuItemViewModel lockerMenuItem)
                {
                    lockerMenuItem.Owner = this;
                }

                _eventAggregator.SubscribeOnUIThread(menuItem);
                ContextMenuItems.Add(menuItem);
            }
        }

        /// <summary>
        /// The context menu entries are initialized with this entry (their visibility may wait on feature toggles).
        /// </summary>
        protected override async Task OnInitializeAsync(CancellationToken cancellationToken)
        {
            await base.OnInitializeAsync(cancellationToken);
            foreach (var menuItem in ContextMenuItems.OfType<IActivate>())
            {
                await menuItem.ActivateAsync(cancellationToken);
            }
        }

        private void OnLockerUpdated(object sender, Locker locker)
        {
            if (_value != null && _value.LockerId == locker.LockerId)
            {
                Value = locker;
            }
        }
    }
}
