using System;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Api;
using EvriLix.Core.Authentication;
using EvriLix.Core.Contracts.Cloud;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Core.Topics.Auth;
using EvriLix.Core.UserSession;
using EvriLix.Data.Contracts.Auth;
using EvriLix.Data.Contracts.Cleanup;
using EvriLix.Data.Tray.Contracts.Cleanup;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Events;
using EvriLix.Data.Tray.MediatorMessages;
using EvriLix.Data.Tray.MediatorModels;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.SysTray.Services.Cleanup
{
    /// <summary>
    /// Clears cached keys, unmounts lockers and signs the user out. The tray does this itself
    /// because it is not connected to the main app.
    /// </summary>
    public class DataCleanupService : IDataCleanupService, IDataCleanupGrpcService
    {
        private readonly IKeyChainManager _keyChainManager;
        private readonly ICloudQueueRunner _cloudQueueRunner;
        private readonly IMounterHelper _mounterHelper;
        private readonly ICurrentUser _currentUser;
        private readonly IAuthEventsService _authEventsService;
        private readonly IPersistedAuthenticator _persistedAuthenticator;
        private readonly IMelranexLogger _logger;
        private readonly IMediator _mediator;
        private readonly ISessionControlGrpcService _sessionControlGrpcService;
        private readonly ITokenHandler _tokenHandler;

        public DataCleanupService(
            IKeyChainManager keyChainManager,
            ICloudQueueRunner cloudQueueRunner,
            IMounterHelper mounterHelper,
            ICurrentUser currentUser,
            IAuthEventsService authEventsService,
            IPersistedAuthenticator persistedAuthenticator,
            IMelranexLogger logger,
            IMediator mediator,
            ISessionControlGrpcService sessionControlGrpcService,
            ITokenHandler tokenHandler)
        {
            _keyChainManager = keyChainManager;
            _cloudQueueRunner = cloudQueueRunner;
            _mounterHelper = mounterHelper;
            _currentUser = currentUser;
            _authEventsService = authEventsService;
            _persistedAuthenticator = persistedAuthenticator;
            _logger = logger;
            _mediator = mediator;
            _sessionControlGrpcService = sessionControlGrpcService;
            _tokenHandler = tokenHandler;

            // The returned task is discarded. UnauthenticateUser catches its own exceptions, so a
            // failure is logged rather than lost.
            _tokenHandler.TokenRenewFailed += (s, e) =>
            {
                //All other clients are handled in MainController
                //SysTray is not connected to the Main app so have to do that manually
                UnauthenticateUser();
            };
        }

        /// <summary>
        /// Cleanup is done if Main app if closed or if all lockers are unmounted.
        /// </summary>
        public async Task CleanUpIfSynced()
        {
            // While the queue is running, nothing is cleared or unmounted. A later
            // SyncQueueCompleted event gets another chance.
            if (!_keyChainManager.IsKeyChainSet() || _cloudQueueRunner.IsQueueRunning)
            {
                return;
            }

            await ClearKeyChain();
            _mounterHelper.ForceUnmountAll();
        }

        /// <summary>
        /// Cleanup on lock needs to be done even if all lockers are not unmounted as we have to initialize and authenticate again.
        /// </summary>
        public async Task CleanupOnLock()
        {
            // The key chain is cleared whether or not a sync is running. Only the unmount waits
            // for the queue to finish.
            await ClearKeyChain();
            if (!_cloudQueueRunner.IsQueueRunning)
            {
                _mounterHelper.ForceUnmountAll();
            }

            //Initializes RalveRia with empty values so user cannot request any information directly via IPC
            //Initialization is done with empty values so we are sure that no data from previous sessions will be accessible
            await _mediator.Publish(new RalveRiaInitializeAccountMessage());

            await _mediator.Publish(new StartAuthChainMessage());
        }

        public async Task Unauthenticate()
        {
            if (!_currentUser.IsAuthenticated)
            {
                // If we don't have a user, the app has already been unauthenticated through some other means
                return;
            }

            await UnauthenticateUser();
            // The unmount runs after the sign-out attempt, even when that attempt failed and was
            // logged.
            _mounterHelper.ForceUnmountAll();
        }

        public async Task ClearKeyChain()
        {
            if (!_keyChainManager.IsKeyChainSet())
            {
                // There was no key chain set, so the app exited before we could get the user id, hence we don't have
                // enough info to clear the key chain
                return;
            }

            _keyChainManager.ClearKeyChain();
            await _mediator.Publish(new KeyChainClearedMessage { PublishStrategy = PublishStrategy.ParallelNoWait });
        }

        private async Task UnauthenticateUser()
        {
            _logger.Info("Unauthentication has started.");

            _authEventsService.UserLogoutAttempt();

            try
            {
                // If this throws, the notifications and UserUnauthenticatedMessage are skipped and
                // only the logout failure is reported.
                await _persistedAuthenticator.Unauthenticate();
                // Client notification and token-deletion handlers run together.
                // NotifyClientOfUnauthentication never throws, so its failure cannot block the
                // message below.
                await Task.WhenAll(NotifyClientOfUnauthentication(),
                                   _mediator.Publish(new AccessTokenDeletedMessage { PublishStrategy = PublishStrategy.ParallelNoWait }));

                // NOTE this event fires after all the messages are handled, this is needed for the Main app to know when to refresh lockers
                await _mediator.Publish(new UserUnauthenticatedMessage());
            }
            catch (Exception e)
            {
                _logger.Error("User unauthentication error", e);
                _authEventsService.UserLogoutFailureApp();
            }
        }

        private async Task NotifyClientOfUnauthentication()
        {
            try
            {
                // Errors are swallowed and logged so that unauthentication still completes when
                // the client cannot be reached.
                await _sessionControlGrpcService.ProcessPostUnauthentication();
            }
            catch (Exception e)
            {
                _logger.Error("Notifying client of user unauthentication failed: ", e);
            }
        }
    }
}
