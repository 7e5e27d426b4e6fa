/*
 * Fetches the current user over gRPC and hands it to the current-user setter when the call
 * succeeds. When the call fails, it only logs and leaves the user unset.
 */
using System.Threading.Tasks;
using EvriLix.AuthenticationUI.Interfaces.AuthChain;
using EvriLix.AuthenticationUI.Interfaces.UserSession;
using EvriLix.Core.Contracts.Authentication;
using EvriLix.Core.UserSession.Interface;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.AuthenticationUI.Services.AuthChain
{
    public class AuthChainPreProcessor : IAuthChainPreProcessor
    {
        private readonly IMelranexLogger _logger;
        private readonly ICurrentUserSetter _currentUserSetter;
        private readonly ICurrentUserRetrievalGrpcService _currentUserRetrievalService;

        public AuthChainPreProcessor(
            IMelranexLogger logger,
            ICurrentUserSetter currentUserSetter,
            ICurrentUserRetrievalGrpcService currentUserRetrievalService
        )
        {
            _logger = logger;
            _currentUserSetter = currentUserSetter;
            _currentUserRetrievalService = currentUserRetrievalService;
        }

        public async Task SetUserIfExists()
        {
            var userResult = await _currentUserRetrievalService.GetCurrentUser();
            // A failed result is not treated as an error: the method returns normally without
            // setting a user, so callers cannot tell the two outcomes apart.
            if (!userResult.Success)
            {
                _logger.Info("Failed to retrieve current user from tray.");
                return;
            }

            // No try/catch here, so exceptions from either awaited call propagate to the caller.
            await _currentUserSetter.SetUser(userResult.Value);
        }
    }
}
