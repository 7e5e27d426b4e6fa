/*
 * Backs one locker row in the left sidebar. Display state lives in change-notifying properties,
 * while rename, offload, make-local, name validation and status display are delegated to the
 * parent LeftSideBarViewModel. The row receives aggregator messages from construction until its
 * first deactivation, and rebuilds its status child through the factory when migration messages
 * arrive. Sync status and progress set on the row reach that child only while it is a
 * LockerSyncStatusViewModel.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Caliburn.Micro;
using EvriLix.Core.Extensions;
using EvriLix.Data;
using EvriLix.Data.Enums;
using EvriLix.Services.DragDropService;
using EvriLix.UIControls.Enums;
using EvriLix.Data.Lockers;
using EvriLix.MigrationUI.Messages;
using EvriLix.Sidebar.LeftSideBar.Factories;

namespace EvriLix.Sidebar.LeftSideBar.ViewModels
{
    /// <summary>
    /// Talleto row in the sidebar. Its LockerStatus screen is a sync or migration status view,
    /// chosen by the factory and swapped when migration messages arrive.
    /// </summary>
    public class SideBarItemViewModel : Screen, IDropTarget, IHandle<LockersToMigrateDetectedMessage>, IHandle<SingleLockerMigrationFinishedMessage>
    {
        #region Private Fields

        private readonly LeftSideBarViewModel _parent;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Used at construction and again by both message handlers to rebuild the status screen.
        /// </summary>
        private readonly ILockerStatusViewModelFactory _lockerStatusViewModelFactory;

        private Screen _lockerStatus;
        private ImageSource _icon;
        private string _name;
        private string _path;
        private string _tag;
        private LockerStatus _syncStatus;
        private double _syncProgress;
        private bool _isDropTarget;
        private bool _currentUserIsLockerOwner;
        private bool _isOffloaded;
        private bool _isLocalSynced;
        private bool _isSyncRunning;
        private bool _isCloudLocker;
        private bool _isConvertEnabled;
        private bool _isShareLockerEnabled;
        private bool _isLeaveLockerEnable;
        private bool _canDeleteLocker;
        private bool _canRenameLocker;
        private string _newName;
        private bool _isRenaming;

        #endregion

        #region Public Properties
        /// <summary>
        /// Locker behind this row; LockerId is copied from it once in the constructor and does not
        /// follow a later reassignment of Item.
        /// </summary>
        public Locker Item { get; set; }

        public Screen LockerStatus
        {
            get => _lockerStatus;
            set => Set(ref _lockerStatus, value);
        }

        /// <summary>
        /// Every row reports LockerGroup.Unknown, so SidebarItemComparer gives all rows the same
        /// group prefix and ordering rests on the names.
        /// </summary>
        public LockerGroup Group => LockerGroup.Unknown;

        public ImageSource Icon
        {
            get => _icon;
            set => Set(ref _icon, value);
        }

        public Guid LockerId { get; }

        public string Name
        {
            get => _name;
            set => Set(ref _name, value);
        }

        public string Path
        {
            get => _path;
            set => Set(ref _path, value);
        }

        public string Tag
        {
            get => _tag;
            set => Set(ref _tag, value);
        }

        public LockerStatus SyncStatus
        {
            get => _syncStatus;
            set
            {
                // The row keeps its own copy and mirrors it into a sync status child. A migration
                // child is left alone, and a sync child created later by a swap starts from its
                // own defaults rather than this value.
                Set(ref _syncStatus, value);

                if (LockerStatus is LockerSyncStatusViewModel lockerSyncVM)
                    lockerSyncVM.SyncStatus = value;
            }
        }

        public double SyncProgress
        {
            get => _syncProgress;
            set
            {
                // Mirrored the same way as SyncStatus, with the same limits.
                Set(ref _syncProgress, value);

                if (LockerStatus is LockerSyncStatusViewModel lockerSyncVM)
                    lockerSyncVM.SyncProgress = value;
            }
        }

        public bool IsDropTarget
        {
            get => _isDropTarget;
            set => Set(ref _isDropTarget, value);
        }

        public bool CurrentUserIsLockerOwner
        {
            get => _currentUserIsLockerOwner;
            set => Set(ref _currentUserIsLockerOwner, value);
        }

        public bool IsOffloaded
        {
            get => _isOffloaded;
            set => Set(ref _isOffloaded, value);
        }

        public bool IsLocalSynced
        {
            get => _isLocalSynced;
            set => Set(ref _isLocalSynced, value);
        }

        public bool IsSyncRunning
        {
            get => _isSyncRunning;
            set => Set(ref _isSyncRunning, value);
        }

        public bool IsCloudLocker
        {
            get => _isCloudLocker;
            set => Set(ref _isCloudLocker, value);
        }

        public bool IsConvertEnabled
        {
            get => _isConvertEnabled;
            set => Set(ref _isConvertEnabled, value);
        }

        public bool IsShareLockerEnabled
        {
            get => _isShareLockerEnabled;
            set => Set(ref _isShareLockerEnabled, value);
        }

        public bool IsLeaveLockerEnabled
        {
            get => _isLeaveLockerEnable;
            set => Set(ref _isLeaveLockerEnable, value);
        }

        public bool CanDeleteLocker
        {
            get => _canDeleteLocker;
            set => Set(ref _canDeleteLocker, value);
        }

        public bool CanRenameLocker
        {
            get => _canRenameLocker;
            set => Set(ref _canRenameLocker, value);
        }

        public string NewName
        {
            // Reads as an empty string while unset, so bindings never see null.
            get => _newName ?? string.Empty;
            set => Set(ref _newName, value);
        }

        public bool IsRenaming
        {
            get => _isRenaming;
            set
            {
                // Runs on every set, true or false: a blank NewName is first seeded from
                // LockerContainerPath.Unextended(Name), then the flag changes.
                if (string.IsNullOrWhiteSpace(NewName))
                    NewName = LockerContainerPath.Unextended(Name);

                Set(ref _isRenaming, value);
            }
        }

        #endregion

        #region Construction

        public SideBarItemViewModel(Locker locker, LeftSideBarViewModel parent, IEventAggregator eventAggregator,
            ILockerStatusViewModelFactory lockerStatusViewModelFactory)
        {
            Item = locker;
            _parent = parent;
            _eventAggregator = eventAggregator;
            _lockerStatusViewModelFactory = lockerStatusViewModelFactory;
            // locker must be non-null, as its id is read here.
            LockerId = locker.LockerId;
            // The status screen reflects migration state at construction; later changes arrive
            // only through the Handle methods.
            LockerStatus = _lockerStatusViewModelFactory.Create(LockerId);

            _eventAggregator.Subscribe(this);
        }

        protected override void OnDeactivate(bool close)
        {
            // Subscription happens only in the constructor, so after any deactivation, closing or
            // not, the row stops receiving migration messages.
            _eventAggregator.Unsubscribe(this);
            base.OnDeactivate(close);
        }

		#endregion
		
        public async void Rename()
        {
            // The parent performs the rename; the Name change is announced only after it
            // completes.
            await _parent.RenameLocker(this);
            NotifyOfPropertyChange(() => Name);
        }

        public void CancelRename()
        {
            // Setting IsRenaming to false after clearing reseeds NewName from Name, because that
            // setter fills any blank NewName.
            NewName = string.Empty;
            IsRenaming = false;
        }

        /// <summary>
        /// sender is unused; the parent acts on this row.
        /// </summary>
        public async void Offload(object sender)
        {
            await _parent.Offload(this);
        }

        public async void MakeLocal(object sender)
        {
            await _parent.MakeLocal(this);
        }
		
        public void TextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Marking the event handled keeps keyboard focus in the text box while renaming with a
            // name the parent rejects, so the user cannot leave the field with it.
            if (IsRenaming && !_parent.ValidateNewName(this))
                e.Handled = true;
        }

        public void ShowStatus(SideBarItemViewModel sidebarItem, MouseButtonEventArgs e)
		{
            // Forwards the row passed in, not necessarily this one, together with the mouse event.
            _parent.ShowStatus(sidebarItem, e);
        }

        /// <summary>
        /// Every row gets this broadcast and asks the factory again. The screen is swapped only
        /// when the returned type differs, e.g. sync becoming migration. With the same type, the
        /// new instance is dropped and the existing screen keeps its state.
        /// </summary>
        public void Handle(LockersToMigrateDetectedMessage message)
        {
            var currentLockerStatus = LockerStatus;
            var newLockerStatus = _lockerStatusViewModelFactory.Create(LockerId);
            if (LockerStatus.GetType() != newLockerStatus.GetType())
            {
                LockerStatus = newLockerStatus;
                // The old screen is closed only after LockerStatus points at its replacement.
                currentLockerStatus.TryClose();
            }
        }

        /// <summary>
        /// Only the row for the finished locker reacts. It always replaces its screen, even with
        /// one of the same type, and closes the old one afterwards.
        /// </summary>
        public void Handle(SingleLockerMigrationFinishedMessage message)
        {
            if (message.LockerId != LockerId)
                return;

            var currentLockerStatus = LockerStatus;
            LockerStatus = _lockerStatusViewModelFactory.Create(LockerId);
            currentLockerStatus.TryClose();
        }
    }
}
