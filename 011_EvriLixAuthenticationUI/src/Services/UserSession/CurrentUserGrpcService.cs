/*
 * Stores a given user in ICurrentUser and then announces UserAuthenticatedMessage on the UI
 * thread. The class implements both the local setter interface and a gRPC service interface.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.AuthenticationUI.Interfaces.UserSession;
using EvriLix.Core.UserSession;
using EvriLix.Core.UserSession.Interface;
using EvriLix.Data.Client.Messages;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.AuthenticationUI.Services.UserSession
{
    // Client-side
    [GrpcService]
    [UsedImplicitly]
    public class CurrentUserGrpcService : ICurrentUserSetter, ICurrentUserGrpcService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMelranexLogger _logger;

        public CurrentUserGrpcService(ICurrentUser currentUser, IEventAggregator eventAggregator, IMelranexLogger logger)
        {
            _currentUser = currentUser;
            _eventAggregator = eventAggregator;
            _logger = logger;
        }

        public async Task SetUser(User user)
        {
            // Any exception from storing the user or from publishing is logged and swallowed, so
            // this method does not report failure to its caller.
            try
            {
                await _currentUser.SetUser(user);

                _logger.Info("Current user is set on client app.");

                // The message is published only after SetUser has completed, so handlers see the
                // newly stored user.
                await _eventAggregator.PublishOnUIThreadAsync(
                    new UserAuthenticatedMessage()
            );
            }
            catch (System.Exception ex)
            {
                _logger.Error("Failed setting current-user on client app", ex);
            }

        }
    }
}
