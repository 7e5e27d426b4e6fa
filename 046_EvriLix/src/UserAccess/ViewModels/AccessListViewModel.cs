/*
 * Backs the manage-access dialog, listing who a locker is shared with and sharing it with new
 * e-mail addresses. The target is either an exported locker received through ExportPathMessage or,
 * when that is null, the current container; each has its own shared-user list, kept only as
 * DataProtection-protected bytes and filled by the share-list message handlers or by a successful
 * share. OnActivate rebuilds SharedUsers from whichever list applies, and OnDeactivate drops the
 * exported target, its list and the entered text. Add shares through the cloud app and, for
 * unknown users, sends an invite instead; the other actions route the resolved locker to further
 * screens.
 */
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Contracts;
namespace EvriLix.UserAccess.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Media;

    using Caliburn.Micro;

    using EvriLix.Application.Abstract;
    using EvriLix.Application.Messages;
    using EvriLix.Core.Analytics;
    using EvriLix.Core.Analytics.Enums;
    using EvriLix.Core.Communication.Models;
    using EvriLix.Core.Contracts;
    using EvriLix.Core.Extensions;
    using EvriLix.Core.Functional;
    using EvriLix.Core.Keys;
    using EvriLix.Core.Sharing;
    using EvriLix.Core.UserSession;
    using EvriLix.Data;
    using EvriLix.Data.Languages;
    using EvriLix.Extensions;
    using EvriLix.FileExplorer;
    using EvriLix.FileExplorer.Messages;
    using EvriLix.FileSystem.Structure.Locker;
    using EvriLix.Logging;
    using EvriLix.Logging.Interfaces;
    using EvriLix.Popup.Messages;
    using EvriLix.Properties;
    using EvriLix.Services;
    using EvriLix.Services.LockerDialog.Messages;
    using EvriLix.Services.LockerDialog.ViewModels;
    using EvriLix.Services.OnboardingService;
    using EvriLix.Sidebar.Messages;
    using EvriLix.SystemBase.Utils;
    using EvriLix.UserAccess.Messages;

    /// <summary>
    /// The view model of the Manage Access View.
    /// </summary>
    [AppScope(Scope.Transient)]
    public class AccessListViewModel : LockerDialogBaseViewModel,
                                       IHandle<ExportPathMessage>,
                                       IHandle<CurrentContainerShareListMessage>,
                                       IHandle<ExportedContainerShareListMessage>,
                                       IHandle<LoadSharedUsersMessage>,
                                       IHandle<CloseDialogWindowMessage>
    {
        /// <summary>
        /// Non-null while the dialog targets a locker other than the current container; the path,
        /// location, name and list lookups below check it first.
        /// </summary>
        private ILockerContainer _exportedContainer;

        private readonly System.Lazy<ImageSource> _icon;

        private readonly CurrentContainer _currentContainer;
        private readonly CurrentUser _currentUser;
        private readonly IApiUserInviteSender _userInviteSender;
        private readonly IMessageDialogService _messageDialogService;
        private readonly ILockerDialogService _lockerDialogService;
        private string _email;
        private bool _isBusy;
        /// <summary>
        /// Shared-user lists are held only in protected form; ResolveContainerShareList picks one
        /// of these two according to _exportedContainer.
        /// </summary>
        private byte[] _currentContainerSharedUsersProtected;
        private byte[] _exportedContainerSharedUsersProtected;
        /// <summary>
        /// Read once in the constructor so that every Protect and Unprotect call in this instance
        /// uses the same entropy.
        /// </summary>
        private byte[] _protectionEntropy;
        private readonly OnboardingMessageService _onboardingMessageService;
        private readonly ICloudApp _cloudApp;
        public BindableCollection<AccessListItemViewModel> SharedUsers { get; } = new BindableCollection<AccessListItemViewModel>();
        /// <summary>
        /// Raw locker name; the LockerName getter wraps it in the localized header, and an empty
        /// value makes OnActivate fall back to the current container's name.
        /// </summary>
        private string _lockerName;
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        public AccessListViewModel(CurrentContainer currentContainer,
                                   CurrentUser currentUser,
                                   IEventAggregator eventAggregator,
                                   UserKeyService userKeyService,
                                   IApiUserInviteSender userInviteSender,
                                   IMessageDialogService messageDialogService,
                                   ILockerDialogService lockerDialogService,
                                   OnboardingMessageService onboardingMessageService,
                                   ICloudApp cloudApp) : base(eventAggregator)
        {
            _currentContainer = currentContainer;
            _currentUser = currentUser;
            _userInviteSender = userInviteSender;
            _messageDialogService = messageDialogService;
            _lockerDialogService = lockerDialogService;
            // The icon image is built only on the first read of DialogIcon.
            _icon = new System.Lazy<ImageSource>(() => IconManager.ToImageSource(Resources.Folder_36));
            _protectionEntropy = DataProtection.RandomEntropy;
            _onboardingMessageService = onboardingMessageService;
            _cloudApp = cloudApp;
        }

        public string Email
        {
            get => _email;
            set => Set(ref _email, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => Set(ref _isBusy, value);
        }

        public string LockerName
        {
            get => String.Format(Strings.LockerSharingHeader, _lockerName);
            set => Set(ref _lockerName, value);
        }

        public ImageSource DialogIcon => _icon.Value;

        protected override void OnActivate()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.Locker, AnalyticsAction.ManageAccessOpened);
            base.OnActivate();

            // Cleared before reloading so a reactivation, such as through LoadSharedUsersMessage,
            // does not duplicate entries.
            SharedUsers.Clear();

            LoadSharingInfo();

            // Handle(ExportPathMessage) sets the name before activation when an exported locker is
            // targeted; otherwise, including after a null export, the current container's name is
            // used.
            if (String.IsNullOrEmpty(_lockerName))
            {
                LockerName = _currentContainer.Value.Name;
            }
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // CheckViewMessages is made to run on the dispatcher thread, directly when already
            // there and through a blocking Invoke otherwise.
            var uiThread = System.Windows.Application.Current.Dispatcher;
            if (uiThread.CheckAccess())
            {
                _onboardingMessageService.CheckViewMessages(view as System.Windows.FrameworkElement, false);
            }
            else
            {
                uiThread.Invoke(() =>
                {
                    _onboardingMessageService.CheckViewMessages(view as System.Windows.FrameworkElement, false);
                });
            }
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);

            // Clears only the exported target and its list; the current container's protected list
            // survives, and the null CurrentContainerShareListMessage published below is ignored
            // by this class's own handler.
            _exportedContainer = null;
            _exportedContainerSharedUsersProtected = null;
            SharedUsers.Clear();
            LockerName = string.Empty;
            Email = string.Empty;

            EventAggregator.PublishOnUIThread(new CurrentContainerShareListMessage(null));
            EventAggregator.PublishOnUIThread(new CloseActivePopupMessage());
        }

        /// <summary>
        /// Shares the locker with the entered e-mail address.
        /// </summary>
        public async void Add()
        {
            // A second call while a share is in progress is ignored.
            if (IsBusy)
            {
                return;
            }

            AccessListItemViewModel newItem = null;

            try
            {
                IsBusy = true;

                // Early returns still run the finally block, so IsBusy is reset and the e-mail
                // text cleared even after a validation error.
                if (!Email.IsValidEmail())
                {
                    ShowError(Strings.InvalidEmailFormat);
                    return;
                }

                var existingUser = SharedUsers.Any(u => u.Email.Equals(Email, StringComparison.InvariantCultureIgnoreCase));

                if (existingUser)
                {
                    ShowError(Strings.EmailAlreadyAdded);
                    return;
                }

                newItem = new AccessListItemViewModel(GuiShareStatus.New, Email, Email.Equals(_currentUser.User.Email), true);

                // GetResolvedPath shares the exported locker when it has a non-empty path,
                // otherwise the current container.
                Result<ShareListResponse> result = await _cloudApp.LocalShare(GetResolvedPath(), Email);

                // An unknown recipient is recognised by comparing the error text with the
                // localized user-not-found string; that case sends an invite instead of counting
                // as a failure, and the new item is not added to SharedUsers.
                if (result.Value != null && !result.Value.KeyChainRetrieveSuccess && result.Value.ErrorMessage.Equals(Strings.UserNotFound))
                {
                    newItem.IsExistingUser = false;

                    SendInvites(new List<string> { Email });

                    _messageDialogService.ShowInfoMessage(string.Format(Strings.WeHaveSentEmailInvite, Email), Strings.UserIsNotOnEvriLix);
                    AnalyticsTriggers.FireEvent(AnalyticsCategory.Locker, AnalyticsAction.OtherUserIsNotRegistered, "0_1 registered");

                }
                else if (!result.Success || !result.Value.Success || result.Value.SharedUsers == null)
                {
                    // Shows the server's message when there is one, else a generic one; the item
                    // is marked failed and not added to the list.
                    _messageDialogService.ShowErrorMessage(result.Value?.ErrorMessage ?? Strings.FailedToShareLocker);
                    newItem.UpdateStatus(GuiShareStatus.Failed);
                }
                else
                {
                    // The returned list replaces the stored one for the active target, so the next
                    // activation lists the server's view including the new user.
                    UpdateContainerAccess(result.Value.SharedUsers);

                    // The sidebar badge is only refreshed when the current container, not an
                    // exported locker, is the target.
                    if (_exportedContainer == null)
                    {
                        // Update the sidebar share badge
                        EventAggregator.PublishOnUIThread(new RefreshShareBadgesMessage(Email, SharedUsers.Count));
                    }

                    newItem.UpdateStatus(GuiShareStatus.Shared);
                    SharedUsers.Add(newItem);

                    AnalyticsTriggers.FireEvent(AnalyticsCategory.Locker, AnalyticsAction.OtherUserIsNotRegistered, "1_1 registered");
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed to share locker", e);
                _messageDialogService.ShowErrorMessage(e.Message);

                newItem.UpdateStatus(GuiShareStatus.Failed);
            }
            finally
            {
                IsBusy = false;
                Email = string.Empty;
            }
        }

        /// <summary>
        /// Writes the protected list into the slot for the active target, matching the choice made
        /// by ResolveContainerShareList.
        /// </summary>
        private void UpdateContainerAccess(List<string> sharedUsers)
        {
            if (_exportedContainer == null)
            {
                _currentContainerSharedUsersProtected = DataProtection.Protect(sharedUsers, _protectionEntropy);
            }
            else
            {
                _exportedContainerSharedUsersProtected = DataProtection.Protect(sharedUsers, _protectionEntropy);
            }
        }

        private void LoadSharingInfo()
        {
            try
            {
                // Unprotected with the same entropy; a result that is not a List<string> becomes
                // null and nothing is added, and any exception is logged and shown as a warning.
                List<string> sharedUsersList = DataProtection.Unprotect(ResolveContainerShareList(), _protectionEntropy) as List<string>;

                if (sharedUsersList == null)
                {
                    return;
                }

                SharedUsers.AddRange(sharedUsersList.Select(x =>
                {
                    // Each entry is marked as shared; the flag for the signed-in user comes from
                    // an exact string comparison with their e-mail.
                    bool isCurrentUser = x.Equals(_currentUser.User.Email);
                    return new AccessListItemViewModel(GuiShareStatus.Shared, x, isCurrentUser, true);
                }));
            }
            catch (Exception ex)
            {
                _logger.Error(Strings.FailedToRetrieveSharedUsersList, ex);
                ShowError(Strings.FailedToLoadSharingInfo);
            }
        }

        private void ShowError(string errorMessage)
        {
            _messageDialogService.ShowWarningMessage(errorMessage, Strings.EvriLixTitle);
        }

        private byte[] ResolveContainerShareList()
        {
            if (_exportedContainer != null)
            {
                return _exportedContainerSharedUsersProtected;
            }

            return _currentContainerSharedUsersProtected;
        }

        public void Next()
        {
            // The location is captured before _exportedContainer is cleared, so the queued
            // success-screen message still names the right locker.
            var lockerPath = _exportedContainer == null ? _currentContainer.Value.LockerLocation : _exportedContainer.LockerLocation;
            EventAggregator.BeginPublishOnUIThread(
                new ShowSuccessScreenMessage(lockerPath));
            _exportedContainer = null;
        }

        /// <summary>
        /// Sends invites to the users in the <paramref name="accessList"/>
        /// after a locker has been shared but the user has no Evrilix account
        /// </summary>
        private async void SendInvites(IEnumerable<string> accessList)
        {
            try
            {
                if (accessList.Any())
                {
                    // The invite names the exported locker when one is targeted, otherwise the
                    // current container.
                    await _userInviteSender.SendInvites(accessList, _exportedContainer == null ? _currentContainer.Value.ExtendedName : _exportedContainer.ExtendedName, CancellationToken.None);
                }
            }
            catch (Exception e)
            {
                _logger.Warning(Strings.FailedToSendUserInvitations, e);
            }
        }

        public void ShowInExplorer()
        {
            var lockerPath = _exportedContainer == null ? _currentContainer.Value.LockerLocation : _exportedContainer.LockerLocation;
            EventAggregator.PublishOnUIThread(new ShowInExplorerMessage(lockerPath));
        }

        public async Task ShareViaDropbox()
        {
            // Falls back to the current container when nothing is exported; OnDeactivate then
            // resets the dialog state as a close would.
            var container = _exportedContainer ?? _currentContainer.Value;

            _lockerDialogService.ShowShareViaDropbox(container);
            OnDeactivate(true);
        }

        public async Task ShareViaGoogleDrive()
        {
            var container = _exportedContainer ?? _currentContainer.Value;

            _lockerDialogService.ShowShareViaGoogleDrive(container);
            OnDeactivate(true);
        }

        public void Close()
        {
            // OnDeactivate is called explicitly after the base close so the exported target, its
            // list and the entered text are reset.
            base.Close();
            OnDeactivate(true);
        }

        public void Handle(CloseDialogWindowMessage message)
        {
            // Closing the dialog window from elsewhere resets state the same way as Close.
            OnDeactivate(true);
        }

        public void Handle(ExportPathMessage message)
        {
            // A null locker switches back to the current container and sets a null name, which
            // OnActivate then replaces with the current container's name.
            _exportedContainer = message.Locker;
            LockerName = _exportedContainer?.Name;
        }

        public void Handle(CurrentContainerShareListMessage message)
        {
            // A null list is ignored, so the previously stored current-container list stays in
            // place.
            if (message.SharedUsers != null)
            {
                _currentContainerSharedUsersProtected = DataProtection.Protect(message.SharedUsers, _protectionEntropy);
            }
        }

        public void Handle(ExportedContainerShareListMessage message)
        {
            // Unlike the current-container handler, null clears the exported list, which is what
            // ManageAccess sends when the current container is the target.
            if (message.SharedUsers == null)
            {
                _exportedContainerSharedUsersProtected = null;
            }
            else
            {
                _exportedContainerSharedUsersProtected = DataProtection.Protect(message.SharedUsers, _protectionEntropy);
            }
        }

        private string GetResolvedPath()
        {
            // An exported locker whose path is null or empty falls back to the current container's
            // path.
            return string.IsNullOrEmpty(_exportedContainer?.Path) == false
                ? _exportedContainer?.Path
                : _currentContainer.Value.Path;
        }

        public void Handle(LoadSharedUsersMessage message)
        {
            // Reactivation rebuilds SharedUsers from the stored list and fires the opened
            // analytics event again.
            OnActivate();
        }

        public void ShareLockerClicked(object sender, EventArgs e)
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.Locker, AnalyticsAction.ShareLockerClicked);
        }
    }
}
