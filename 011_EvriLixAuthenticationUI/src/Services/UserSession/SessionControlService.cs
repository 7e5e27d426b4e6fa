/*
 * Drives session state changes on the client: locking through the locally called LockUser, plus
 * several notifications exposed through its gRPC interface that are translated into event
 * aggregator messages. LockUser runs the progress screen, popup closing, onboarding stop,
 * lock-begin broadcast and keychain lock concurrently. It sets SettingsManager.IsMainAppLocked
 * only after all of them succeed. BeginLogout does not log out itself; it publishes
 * LogoutRequestedMessage, which SessionControlNotificationService handles.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.AuthenticationUI.Interfaces.UserSession;
using EvriLix.Core.Contracts.Authentication;
using EvriLix.Core.Settings;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Enums.ScreenNavigation;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Client.Messages.ScreenNavigation;
using EvriLix.Data.Contracts.Auth;
using EvriLix.Data.Languages;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.AuthenticationUI.Services.UserSession
{
    // Client
    [GrpcService]
    [UsedImplicitly]
    public class SessionControlService : ISessionControlService, ISessionControlGrpcService
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IAuthScreenActivator _authScreenActivator;
        private readonly IKeychainTrayGrpcService _keychainTrayGrpcService;
        private readonly IMelranexLogger _logger;
        private readonly IMessageDialogService _messageDialogService;

        public SessionControlService(
            IEventAggregator eventAggregator,
            IAuthScreenActivator authScreenActivator,
            IKeychainTrayGrpcService keychainTrayGrpcService,
            IMelranexLogger logger,
            IMessageDialogService messageDialogService)
        {
            _eventAggregator = eventAggregator;
            _authScreenActivator = authScreenActivator;
            _keychainTrayGrpcService = keychainTrayGrpcService;
            _logger = logger;
            _messageDialogService = messageDialogService;
        }
        public async Task LockUser()
        {
            // All five calls are made while the array is built, so the screen change, the three
            // messages and the keychain lock proceed together with no ordering between them.
            var tasks = new[]
            {
                _authScreenActivator.ActivateLockingInProgressScreen(),
                _eventAggregator.PublishOnUIThreadAsync(new CloseActivePopupMessage()),
                _eventAggregator.PublishOnUIThreadAsync(new StopOnboardingMessage()),
                _eventAggregator.PublishOnUIThreadAsync(new LockBeginMessage()),
                _keychainTrayGrpcService.LockKeyChain()
            };

            try
            {
                await Task.WhenAll(tasks);
                // Reached only when every task succeeded. On any failure the flag keeps its
                // previous value and an error dialog is shown instead.
                SettingsManager.IsMainAppLocked = true;
            }
            catch (System.Exception ex)
            {
                _logger.Error("Failed to lock the app:", ex);
                _messageDialogService.ShowErrorMessage(Strings.LockFailure);
            }
        }

        public Task ProcessPostUnauthentication()
        {
            // Unlike LockUser, the locked flag is set unconditionally and before the message is
            // published.
            SettingsManager.IsMainAppLocked = true;
            return _eventAggregator.PublishOnUIThreadAsync(new UnauthenticatedMessage());
        }

        public Task BeginLogout()
        {
            return _eventAggregator.PublishOnUIThreadAsync(new LogoutRequestedMessage());
        }

        public async Task NotifySuccessfulAppUnlock()
        {
            // Awaited one after another, so the navigator actions are set on the UI thread before
            // the unlock and container-ready messages go out on background threads.
            await _eventAggregator.PublishOnUIThreadAsync(new SetScreenNavigatorActionsMessage(ReturnScreenType.EncryptType));
            await _eventAggregator.PublishOnBackgroundThreadAsync(new KeychainSuccessfulUnlockMessage());
            await _eventAggregator.PublishOnBackgroundThreadAsync(new ContainerReadyToInitializeMessage());
        }

        public async Task NotifySuccessfulRecoveryKeyUpdate()
        {
            // The sequential awaits keep BackToExplorerMessage ahead of
            // ContainerReadyForInitializationMessage.
            await _eventAggregator.PublishOnUIThreadAsync(new BackToExplorerMessage());
            await _eventAggregator.PublishOnUIThreadAsync(new ContainerReadyForInitializationMessage());
        }
    }
}
