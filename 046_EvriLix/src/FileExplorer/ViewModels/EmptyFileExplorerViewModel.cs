/*
 * Drives the explorer's empty-state screen by working out which empty condition applies and then
 * gating paste, drop and new-folder actions on it. AfterActivate calls SetState first, then uses
 * the flags it produced to lock or restore the sidebar, publishes whether a local locker is
 * loaded, and runs onboarding checks once per signed-in session. SetState clears the four state
 * flags and sets at most one of them. Changes to IsNoLocker, IsNoLocalLockers, search mode or the
 * clipboard re-raise property notifications so bound controls refresh. Paste itself is only
 * forwarded to subscribers through the FilesPasted event.
 */
using System;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Authentication;
using EvriLix.Core.Extensions;
using EvriLix.Core.Settings;
using EvriLix.Core.UserSession;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data;
using EvriLix.Data.Enums;
using EvriLix.FileExplorer.Enums;
using EvriLix.FileExplorer.Messages;
using EvriLix.Data.Client.Messages;
using EvriLix.FileSystem.Interfaces;
using EvriLix.Services;
using EvriLix.Services.DragDropService;
using EvriLix.Services.Index;
using EvriLix.Services.OnboardingService;
using EvriLix.Sidebar.LeftSideBar.Enums;
using EvriLix.Sidebar.LeftSideBar.Messages;
using EvriLix.SystemBase.Utils;
using EvriLix.UserAccess;

namespace EvriLix.FileExplorer.ViewModels
{
    [AppScope(Scope.AppLocal)]
    public class EmptyFileExplorerViewModel : BaseFileExplorerViewModel, IHandle<ClipboardContentChangedMessage>,
        IHandle<LockerDeletedMessage>, IHandle<MountedLockerPathMessage>
    {
        private readonly FileItemViewModel _fileItemViewModel;
        private readonly IFileCopyPasteService _fileCopyPasteService;
        public event EventHandler? FilesPasted;
        private readonly IEventAggregator _eventAggregator;
        private readonly FilesIndex _filesIndex;
        private readonly CurrentContainer _currentContainer;
        private readonly Application.Abstract.ILockerDialogService _lockerDialogService;
        private readonly CurrentUser _currentUser;

        private bool _isLockerEmpty;
        private bool _isNoLocker;
        private bool _isFolderEmpty;
        private bool _isNoLocalLockers;
        /// <summary>
        /// Set once onboarding checks have run, so later activations skip them; cleared again when
        /// the user becomes unauthenticated.
        /// </summary>
        private bool _isEmptyScreenShown;

        public EmptyFileExplorerViewModel(Navigator navigator, IEventAggregator eventAggregator, FileItemViewModel fileItemViewModel, IFileCopyPasteService fileCopyPasteService, IDragDropService dragDropService, FilesIndex filesIndex, CurrentContainer currentContainer, Application.Abstract.ILockerDialogService lockerDialogService, OnboardingMessageService onboardingMessageService, CurrentUser currentUser, ILockerPermissionManager lockerPermissionManager, IPersistedAuthenticator authenticator) : base(navigator, eventAggregator, dragDropService, onboardingMessageService, lockerPermissionManager)
        {
            _fileItemViewModel = fileItemViewModel;
            _fileCopyPasteService = fileCopyPasteService;
            _eventAggregator = eventAggregator;
            _filesIndex = filesIndex;
            _currentContainer = currentContainer;
            _lockerDialogService = lockerDialogService;
            _currentUser = currentUser;

            // Resetting the flag on sign-out lets the next activation after a new sign-in run the
            // onboarding checks again.
            authenticator.Unauthenticated += (s, e) => _isEmptyScreenShown = false;
        }

        public bool IsLockerEmpty
        {
            get => _isLockerEmpty;
            set => Set(ref _isLockerEmpty, value);
        }

        public bool IsNoLocker
        {
            get => _isNoLocker;
            set
            {
                // The value is stored first, then UpdateState re-raises the gated properties,
                // because paste, drop and new-folder availability all depend on this flag.
                Set(ref _isNoLocker, value);
                UpdateState();
            }
        }

        /// <summary>
        /// Unlike IsNoLocker and IsNoLocalLockers, this flag and IsLockerEmpty do not feed the
        /// gated properties, so their setters call no UpdateState.
        /// </summary>
        public bool IsFolderEmpty
        {
            get => _isFolderEmpty;
            set => Set(ref _isFolderEmpty, value);
        }

        public bool IsNoLocalLockers
        {
            get => _isNoLocalLockers;
            set
            {
                Set(ref _isNoLocalLockers, value);
                UpdateState();
            }
        }

        /// <summary>
        /// Computed on each read and never raised by its own setter, so bindings only see changes
        /// when UpdateState notifies it.
        /// </summary>
        public bool IsDropAllowed => !IsSearchMode &&
                                     !IsNoLocker &&
                                     !IsNoLocalLockers &&
                                     CanEditAddDeleteFiles;

        public void AfterActivate()
        {
            // State must be settled before the sidebar and locker-loaded messages below, since
            // both read the flags SetState produces.
            SetState();

            // With no locker at all the sidebar is closed and locked; an empty locker restores the
            // saved visibility unlocked; an empty folder leaves the sidebar untouched.
            if (IsNoLocker || IsNoLocalLockers)
            {
                _eventAggregator.PublishOnUIThread(new SideBarToggleMessage(false, isLock: true));
            }
            else if (IsLockerEmpty)
            {
                _eventAggregator.PublishOnUIThread(new SideBarToggleMessage(SettingsManager.GlobalSettings.IsSidebarVisible,
                    isLock: false));
            }

            // isLocalLocker is true unless one of the two no-locker flags is set.
            _eventAggregator.PublishOnBackgroundThread(new LockerLoadedMessage(isLocalLocker: !IsNoLocker && !IsNoLocalLockers));

            if (!_isEmptyScreenShown)
            {
                // Null settings count as onboarding not passed, and the shown flag stays false, so
                // the check is retried on the next activation.
                if (_currentUser.Settings?.IsOnboardingPassed ?? false)
                {
                    _isEmptyScreenShown = true;
                    // Show needed Onboaring Messages
                    CheckOnboardingMessages();
                }
            }
        }

        /// <summary>
        /// Resets every flag, then sets at most one of them, choosing the first matching case in
        /// order.
        /// </summary>
        internal void SetState()
        {
            IsNoLocker = false;
            IsLockerEmpty = false;
            IsFolderEmpty = false;
            IsNoLocalLockers = false;

            // A mounted current container means the explorer has content to show, so all flags
            // stay false.
            if (_currentContainer?.HasValue == true && _currentContainer.Value?.IsMounted == true)
            {
                return;
            }

            // Null recents, an empty list or recents that are all inaccessible give IsNoLocker;
            // for example two recents both marked IsNotAccessible make Any false.
            if (_currentUser.Settings?.Recents?.Any(r=>!r.IsNotAccessible) != true)
            {
                IsNoLocker = true;
            }
            else if (_currentContainer?.IsOffloadedLocker == true)
            {
                // For an offloaded locker only the raw index is checked, so the locker counts as
                // empty only when the index holds no files at all.
                IsLockerEmpty = _filesIndex.Files.Count == 0;
            }
            else if (_filesIndex?.Files.All(f => f.Value.Item.Path.IsSyncFile()) == true &&
                     _filesIndex?.FilteredFiles.Any(ff => !ff.Item.Path.IsSyncFile()) == false)
            {
                IsLockerEmpty = true;
            }
            else if (_filesIndex?.FilteredFiles?.Any() != true)
            {
                // Reached when the locker holds real files but the current filtered view shows
                // nothing.
                IsFolderEmpty = true;
            }
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);

            // Republishes the saved sidebar visibility when the screen goes away, replacing the
            // state AfterActivate set.
            _eventAggregator.PublishOnUIThread(new SideBarToggleMessage(SettingsManager.GlobalSettings.IsSidebarVisible));
        }

        /// <summary>
        /// Left empty because this screen has no items that can be selected.
        /// </summary>
        protected override void AllDeselected()
        {
        }

        public void CreateNewFolder()
        {
            _fileItemViewModel.CreateNewFolder();
        }

        public bool IsPasteEnabled => GetIsPasteEnabled();

        /// <summary>
        /// Performs no paste itself; handlers of FilesPasted do the work.
        /// </summary>
        public void Paste()
        {
            FilesPasted?.Invoke(this, EventArgs.Empty);
        }

        public void CreateLocker()
        {
            // The click is logged to analytics before the dialog opens, with LockHere as the
            // source and OnThisPc as the grouping.
            AnalyticsTriggers.FireEvent(AnalyticsCategory.Button,
                AnalyticsAction.Click,
                LockerSource.LockHere.ToDisplayName());

            _lockerDialogService.ShowCreateNewLockerDialog(LockerSource.LockHere, GroupingEnum.OnThisPc);
        }

        public void Handle(ClipboardContentChangedMessage message)
        {
            // Only paste availability depends on clipboard contents, so only IsPasteEnabled is
            // re-raised.
            NotifyOfPropertyChange(() => IsPasteEnabled);
        }

        protected override void SearchModeChanged()
        {
            base.SearchModeChanged();

            // Search mode is one of the gates for paste, drop and new-folder, so all three are
            // refreshed.
            UpdateState();
        }

        private bool GetIsPasteEnabled()
        {
            // There must be something to paste, either in the app's copy service or as a file drop
            // list on the system clipboard, and the same gates as IsDropAllowed must all pass.
            return (_fileCopyPasteService.CanPaste() || Clipboard.ContainsFileDropList()) &&
                   !IsSearchMode &&
                   !IsNoLocker &&
                   !IsNoLocalLockers &&
                   CanEditAddDeleteFiles;
        }

        private void UpdateState()
        {
            NotifyOfPropertyChange(() => IsPasteEnabled);
            NotifyOfPropertyChange(() => IsDropAllowed);
            // IsNewFolderEnabled is declared on the base view model.
            NotifyOfPropertyChange(() => IsNewFolderEnabled);
        }

        public void Handle(LockerDeletedMessage message)
        {
            // Unlike SetState, this counts recents whether or not they are accessible, and it only
            // ever sets the flag, never clears it.
            if(_currentUser.Settings?.Recents?.Any() != true)
            {
                IsNoLocker = true;
            }
        }
    }
}
