/*
 * Relays authentication callbacks arriving through a gRPC service interface into the app. Errors,
 * login bring-to-front requests and sign-outs are published on the UI thread through the
 * Caliburn.Micro event aggregator. A successful user goes to the user authenticator, which raises
 * its Authenticated event.
 */
using Caliburn.Micro;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts.Authentication;
using EvriLix.Core.UserSession;
using EvriLix.Data.Client.Messages;
using System.Threading.Tasks;

namespace EvriLix.Services.Authentication
{
    /// <summary>
    /// <see cref="IAuthenticationClientGrpcService"/>
    /// </summary>
    public class AuthenticationClientGrpcService : IGrpcService<IAuthenticationClientGrpcService>, IAuthenticationClientGrpcService
    {
        private readonly Services.IUserAuthenticator _userAuthenticator;
        private readonly IEventAggregator _eventAggregator;

        public AuthenticationClientGrpcService(Services.IUserAuthenticator userAuthenticator, IEventAggregator eventAggregator)
        {
            _userAuthenticator = userAuthenticator;
            _eventAggregator = eventAggregator;
        }

        public Task AuthenticatedWithDeepLink(User user, string errorMessage)
        {
            // An error takes precedence: it is published, and any user passed with it is ignored.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                return _eventAggregator.PublishOnUIThreadAsync(new UserAuthenticationErrorMessage(errorMessage));
            }

            // With no error and no user, nothing happens and an already completed task is
            // returned.
            if (user == null)
            {
                return Task.CompletedTask;
            }

            // The Authenticated event is raised synchronously here, so its handlers have finished
            // before the completed task is returned.
            _userAuthenticator.OnUserAuthenticated(user);
            return Task.CompletedTask;
        }

        public Task AuthenticationRequestReceivedWithDeepLink()
        {
            return _eventAggregator.PublishOnUIThreadAsync(new BringToFrontAfterLoginMessage());
        }

        public Task Unauthenticated()
        {
            return _eventAggregator.PublishOnUIThreadAsync(new UnauthenticatedMessage());
        }
    }
}
