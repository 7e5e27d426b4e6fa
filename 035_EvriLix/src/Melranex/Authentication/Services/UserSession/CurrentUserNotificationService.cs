/*
 * When MediatR publishes AccessTokenDeletedMessage, the current user is cleared. The key chain
 * services handle the same message to drop the password and the key chain.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.UserSession;
using EvriLix.Data.Tray.MediatorMessages;

namespace Melranex.Authentication.Services.UserSession
{
    public class CurrentUserNotificationService : INotificationHandler<AccessTokenDeletedMessage>
    {
        private readonly ICurrentUser _currentUser;

        public CurrentUserNotificationService(ICurrentUser currentUser)
        {
            _currentUser = currentUser;
        }

        public Task Handle(AccessTokenDeletedMessage notification, CancellationToken cancellationToken)
        {
            _currentUser.Clear();
            return Task.CompletedTask;
        }
    }
}
