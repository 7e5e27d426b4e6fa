/*
 * Reacts to an identity update notification by discarding and restarting the local key chain.
 * Handle only delegates to ReloadKeyChain. ReloadKeyChain stops early when no key chain is set or
 * when the key chain was updated recently. Otherwise it shows the updating-login-info screen if
 * the main app is running, clears the key chain, and publishes StartAuthChainMessage through
 * MediatR so the authentication chain runs again.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Data.Contracts.Auth;
using EvriLix.Logging.Interfaces;
using EvriLix.Data.Tray.Contracts.Cleanup;
using EvriLix.Data.Tray.Contracts.Communication;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Events.NotificationCenter;
using EvriLix.Data.Tray.MediatorMessages;
using EvriLix.Data.Defaults;
using EvriLix.Logging.Enums;
using EvriLix.Core.Wrappers.Interface;

namespace Melranex.Authentication.Services
{
    public class AuthNotificationService : INotificationHandler<IdentityUpdateEventReceived>
    {
        private readonly IKeyChainManager _keyChainManager;
        private readonly IMediator _mediator;
        private readonly IMelranexLogger _logger;
        private readonly IMainAppInfoService _mainAppInfoService;
        private readonly IAuthScreenActivatorGrpcService _authScreenActivator;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly IDataCleanupService _dataCleanupService;

        public AuthNotificationService(IKeyChainManager keyChainManager,
            IMediator mediator,
            IMelranexLogger logger,
            IMainAppInfoService mainAppInfoService,
            IAuthScreenActivatorGrpcService authScreenActivator,
            IDateTimeProvider dateTimeProvider,
            IDataCleanupService dataCleanupService)
        {
            _keyChainManager = keyChainManager;
            _mediator = mediator;
            _logger = logger;
            _mainAppInfoService = mainAppInfoService;
            _authScreenActivator = authScreenActivator;
            _dateTimeProvider = dateTimeProvider;
            _dataCleanupService = dataCleanupService;
        }

        public async Task Handle(IdentityUpdateEventReceived notification, CancellationToken cancellationToken)
        {
            await ReloadKeyChain();
        }

        private async Task ReloadKeyChain()
        {
            if (!_keyChainManager.IsKeyChainSet())
            {
                _logger.Info("Did not reload KeyChain as it is not set.");

                return;
            }

            // An update within Constants.TimeoutTime of now is treated as coming from this app.
            // For example, a key chain updated 5 seconds ago is kept whenever TimeoutTime exceeds
            // 5 seconds. UpdatedAt is converted to UTC so it compares correctly with UtcNow.
            if ((_dateTimeProvider.UtcNow - _keyChainManager.KeyChain.UpdatedAt.ToUniversalTime()) < Constants.TimeoutTime)
            {
                _logger.Info("Did not reload KeyChain as it was updated by the app itself.");

                return;
            };

            // The screen is requested only while the main app runs to show it; the cleanup below
            // happens either way.
            if (_mainAppInfoService.IsAppRunning())
            {
                await _authScreenActivator.ActivateUpdatingLoginInfoScreen();
            }

            // Clearing happens before the chain restarts, so the chain runs against an empty key
            // chain.
            await _dataCleanupService.ClearKeyChain();
            await _mediator.Publish(new StartAuthChainMessage());
        }
    }
}
