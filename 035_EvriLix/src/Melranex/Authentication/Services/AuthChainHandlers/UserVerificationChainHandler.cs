using Melranex.Authentication.Interfaces;

using EvriLix.Core.UserSession;
using EvriLix.Data.Tray.Contracts.Chain;

namespace Melranex.Authentication.Services.AuthChainHandlers {
    /// <summary>
    /// This handler is responsible for:
    /// First verifying user authentication
    /// If not authenticated the user attempts auto login with fallback to the login screen
    /// </summary>
    public class UserVerificationChainHandler : IChainHandler {
        private readonly IAuthenticatorService _authenticatorService;
        private readonly ICurrentUser _currentUser;

        public UserVerificationChainHandler(IAuthenticatorService authenticatorService,
            ICurrentUser currentUser) {
            _authenticatorService = authenticatorService;
            _currentUser = currentUser;
        }

        /// <summary>
        /// Lowest order number shown, so this check runs before the reset handler at 400.
        /// </summary>
        public int OrderNo => 100;

        /// <summary>
        /// Returns true only when already signed in; false stops the chain while sign-in goes on
        /// elsewhere.
        /// </summary>
        public bool Handle() {
            if(_currentUser.IsAuthenticated) {
                return true;
            }

            // The returned task is not awaited, so the chain gets false before auto login or the
            // login screen finishes.
            _authenticatorService.AttemptAutoLoginWithFallbackToLoginScreen();

            return false;
        }
    }
}
