/*
 * Reports a user log-in to the backend when the user's key chain is unlocked. It sends one
 * LogInUser action stamped with the current UTC time, and only for users in an organization.
 * Failures are logged and swallowed, so the notification handler does not fault from API errors.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Api.Contracts;
using EvriLix.Api.Contracts.User;
using EvriLix.Core.UserSession;
using EvriLix.Data.Tray.Events;
using System.Threading;
using EvriLix.Logging.Interfaces;
using EvriLix.Logging.Enums;
using EvriLix.SystemBase.Utils;


namespace EvriLix.SysTray.Services
{
    [AppScope(Scope.Singleton)]
    public class UserActionsService : INotificationHandler<UserKeyChainUnlocked>
    {
        private readonly IUserActionsApiClient _apiClient;
        private readonly IMelranexLogger _logger;
        private readonly ICurrentUser _currentUser;

        public UserActionsService(IUserActionsApiClient apiClient, IMelranexLogger logger, ICurrentUser currentUser)
        {
            _apiClient = apiClient;
            _logger = logger;
            _currentUser = currentUser;
        }

        private async Task SendUserLogIn()
        {
            try
            {
                // do not send User Log In when user is not in organization
                if (_currentUser?.User?.OrganizationKey == null)
                {
                    return;
                }

                // The invariant culture keeps the format fixed, with millisecond precision; the
                // string carries no offset, so the receiver must read it as UTC.
                var dateString = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

                var action = new UserAction()
                {
                    Action = UserActionType.LogInUser,
                    Date = dateString,
                };

                // CancellationToken.None means the send is not cut short by the notification's
                // token.
                await _apiClient.SendUserAction(new[] { action }, CancellationToken.None);
            }
            catch (Exception e)
            {
                _logger.Error("Failed to send user log in event to backend", e);
            }
        }

        public Task Handle(UserKeyChainUnlocked notification, CancellationToken cancellationToken)
        {
            return SendUserLogIn();
        }

    }
}
