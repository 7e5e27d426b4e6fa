/*
 * Holds the header bar's state: the back-navigation target, menu visibility, the app version text
 * and the signed-in account's email. Event-aggregator messages drive state changes. Its public
 * actions either open links or dialogs, or publish messages back onto the aggregator on the UI
 * thread. A force-update flag, once set by its message, masks the menu and the back target. Login
 * and logout messages update the authenticated flag and the email, and then rebroadcast the email.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.AppUpdateUI.Messages;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Enums.ScreenNavigation;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Client.Messages.MenuBar;
using EvriLix.Data.Client.Messages.Loading;
using EvriLix.Data.Client.Messages.ScreenNavigation;
using EvriLix.Data.Languages;
using EvriLix.Menubar.ViewModels;
using EvriLix.Onboarding.MasterPassword.Messages;
using EvriLix.SystemBase.Utils;
using EvriLix.UIControls.Interfaces;
using EvriLix.Core.Settings;
using EvriLix.Core.UserSession;

namespace EvriLix.Shell {
    [AppScope(Scope.Single, false, AppUsing.Subscription)]
    public class HeaderBarViewModel : Screen, IHandle<MenuBarToggleMessage>, IHandle<SetScreenNavigatorActionsMessage>, IHandle<BackToExplorerMessage>, IHandle<ClearHeaderBarOnForceUpdateMessage>, IHandle<UnauthenticatedMessage>, IHandle<LoadingScreenActivatedMessage>, IHandle<UserAuthenticatedMessage> {
        private readonly ILockerDialogService _lockerDialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ICurrentUser _currentUser;
        private readonly ILinkOpener _linkOpener;
        private ReturnScreenType _backAction;
        private bool _menuActive;
        private string _appVersion;
        private bool _userAuthenticated;
        private string _accountEmail;
        private bool _forceUpdateActive;

        public HeaderBarViewModel(ILockerDialogService lockerDialogService, MenuBarViewModel menuBarViewModel,
            IEventAggregator eventAggregator, ICurrentUser currentUser, ILinkOpener linkOpener) {
            MenuBarViewModel = menuBarViewModel;
            _lockerDialogService = lockerDialogService;
            _currentUser = currentUser;
            _linkOpener = linkOpener;
            _eventAggregator = eventAggregator;
            // Strings.Version is used as a composite format string, so the version text fills its
            // {0} slot.
            AppVersion = string.Format(Strings.Version, SettingsManager.GetAppVersion());

            // Puts the back target at None explicitly instead of relying on the enum's default
            // value.
            ClearActions();
        }

        private async Task UserLoggedIn() {
            UserAuthenticated = true;
            // Requires _currentUser.User to be set by the time the authenticated message arrives.
            AccountEmail = _currentUser.User.Email;
            // Published after the properties change, so subscribers receive the same value the
            // header now shows.
            await _eventAggregator.PublishOnUIThreadAsync(new NotifyOfUserEmailChangedMessage(AccountEmail));
        }

        private async Task UserLoggedOut() {
            UserAuthenticated = false;
            // An empty string rather than null is stored and published, so listeners receive a
            // value that clears the shown email.
            AccountEmail = string.Empty;
            await _eventAggregator.PublishOnUIThreadAsync(new NotifyOfUserEmailChangedMessage(AccountEmail));
        }

        public MenuBarViewModel MenuBarViewModel { get; }

        public ReturnScreenType BackAction {
            // While a force update is active, the getter reports None and Back() does nothing. The
            // stored target is kept and would reappear only if the flag were cleared.
            get => ForceUpdateActive ? ReturnScreenType.None : _backAction;
            set => Set(ref _backAction, value);
        }

        public string AccountEmail {
            get => _accountEmail;
            set => Set(ref _accountEmail, value);
        }

        public bool MenuActive {
            // Both conditions must hold: for example, _menuActive true with ForceUpdateActive true
            // yields false.
            get => _menuActive && !ForceUpdateActive;
            set => Set(ref _menuActive, value);
        }

        public bool ForceUpdateActive {
            get => _forceUpdateActive;
            set {
                // Assigned directly rather than through Set. Only MenuActive and BackAction are
                // notified, because their getters read this flag and their bound values change
                // with it.
                _forceUpdateActive = value;
                NotifyOfPropertyChange(nameof(MenuActive));
                NotifyOfPropertyChange(nameof(BackAction));
            }
        }

        public bool UserAuthenticated {
            get => _userAuthenticated;
            set => Set(ref _userAuthenticated, value);
        }

        public string AppVersion {
            get => _appVersion;
            set => Set(ref _appVersion, value);
        }

        public void ShowTos() {
            _linkOpener.ShowTermsOfService();
        }

        public void ShowPolicy() {
            _linkOpener.ShowPrivacyPolicy();
        }

        public void ShowHelpCenter() {
            _linkOpener.ShowHelpCenter();
        }

        public async Task LogOut() {
            await _eventAggregator.PublishOnUIThreadAsync(new LogoutRequestedMessage());
        }

        public async Task ShowAbout() {
            await _lockerDialogService.ShowAbout();
        }

        /// <summary>
        /// Reads the masked BackAction and publishes the navigation message that matches the
        /// target. It then resets the target to None, so a second call does nothing until a new
        /// target arrives.
        /// </summary>
        public async Task Back() {
            switch (BackAction) {
                case ReturnScreenType.ExitManagement:
                    await _eventAggregator.PublishOnUIThreadAsync(new BackToExplorerMessage());
                    break;
                case ReturnScreenType.CreateMasterPassword:
                    await _eventAggregator.PublishOnUIThreadAsync(new ShowCreateMasterPasswordScreen());
                    break;
                case ReturnScreenType.EnterMasterPassword:
                    await _eventAggregator.PublishOnUIThreadAsync(new ShowEnterMasterPasswordScreenMessage());
                    break;
                case ReturnScreenType.None:
                    // Values with no case here fall out of the switch without publishing anything.
                    break;
            }

            BackAction = ReturnScreenType.None;
        }

        public void ClearActions() {
            BackAction = ReturnScreenType.None;
        }

        public Task HandleAsync(SetScreenNavigatorActionsMessage message, CancellationToken cancellationToken) {
            // The latest message wins. It replaces any earlier target, but a force update still
            // hides it.
            BackAction = message.BackAction;

            return Task.CompletedTask;
        }

        public Task HandleAsync(MenuBarToggleMessage message, CancellationToken cancellationToken) {
            MenuActive = message.Active;

            return Task.CompletedTask;
        }

        public Task HandleAsync(BackToExplorerMessage message, CancellationToken cancellationToken) {
            ClearActions();

            return Task.CompletedTask;
        }

        public Task HandleAsync(ClearHeaderBarOnForceUpdateMessage message, CancellationToken cancellationToken) {
            // One-way: no handler here sets the flag back to false.
            ForceUpdateActive = true;

            return Task.CompletedTask;
        }

        public Task HandleAsync(UnauthenticatedMessage message, CancellationToken cancellationToken) {
            // Returns the helper's task so the aggregator awaits the email broadcast.
            return UserLoggedOut();
        }

        public Task HandleAsync(UserAuthenticatedMessage message, CancellationToken cancellationToken) {
            return UserLoggedIn();
        }

        public Task HandleAsync(LoadingScreenActivatedMessage message, CancellationToken cancellationToken) {
            // Entering the loading screen drops any pending back target.
            ClearActions();

            return Task.CompletedTask;
        }
    }
}
