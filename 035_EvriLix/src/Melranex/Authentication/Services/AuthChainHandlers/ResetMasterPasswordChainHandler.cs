/*
 * Ordered authentication chain step that shows the reset-master-password screen once a reset has
 * been requested. Mediator notifications set a pending flag on a reset request and clear it when
 * the user becomes unauthenticated. When the chain calls Handle with the flag set and a key chain
 * present, the screen is activated in the background and the chain stops. In every other case the
 * chain continues.
 */
using System.Threading;
using System.Threading.Tasks;

using MediatR;

using EvriLix.Data.Contracts.Auth;
using EvriLix.Data.Tray.Contracts.Chain;
using EvriLix.Data.Tray.Contracts.Grpc;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Events;
using EvriLix.Data.Tray.MediatorMessages;

namespace Melranex.Authentication.Services.AuthChainHandlers {
    /// <summary>
    /// This handler is responsible for sending reset pass screen to UI
    /// Verification order:
    /// -> Reset master pass
    /// </summary>
    public class ResetMasterPasswordChainHandler : IChainHandler,
        INotificationHandler<ResetMasterPasswordRequestedMessage>,
        INotificationHandler<UserUnauthenticatedMessage> {
        private readonly IKeyChainManager _keyChainManager;
        private readonly IAuthScreenActivatorGrpcService _authScreenActivator;
        private readonly IGrpcRequestTrayWrapper _grpcRequestTrayWrapper;
        /// <summary>
        /// Pending reset request, shared between the notification handlers and the chain Handle.
        /// </summary>
        private bool _showResetMpScreen;

        public ResetMasterPasswordChainHandler(IKeyChainManager keyChainManager,
            IAuthScreenActivatorGrpcService authScreenActivator,
            IGrpcRequestTrayWrapper grpcRequestTrayWrapper) {
            _keyChainManager = keyChainManager;
            _authScreenActivator = authScreenActivator;
            _grpcRequestTrayWrapper = grpcRequestTrayWrapper;
        }

        /// <summary>
        /// Position among chain handlers; the user verification handler in this namespace uses 100.
        /// </summary>
        public int OrderNo => 400;

        /// <summary>
        /// A pending reset request sends the reset screen to the UI once and stops the chain.
        /// </summary>
        public bool Handle() {
            // True lets the chain continue. If no key chain is set yet, the flag stays set, so the
            // request is still pending on a later run.
            if (!_showResetMpScreen || !_keyChainManager.IsKeyChainSet()) {
                return true;
            }

            // Cleared before dispatch so later chain runs do not send the screen again for the
            // same request.
            _showResetMpScreen = false;
            _grpcRequestTrayWrapper.RunInBackground(_authScreenActivator.ActivateResetMasterPasswordScreen);

            return false;
        }

        public Task Handle(UserUnauthenticatedMessage notification, CancellationToken cancellationToken) {
            // An unauthenticated user drops any pending reset request.
            _showResetMpScreen = false;
            return Task.CompletedTask;
        }

        public Task Handle(ResetMasterPasswordRequestedMessage notification, CancellationToken cancellationToken) {
            _showResetMpScreen = true;
            return Task.CompletedTask;
        }
    }
}
