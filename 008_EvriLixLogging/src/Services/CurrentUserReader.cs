/*
 * MediatR notification handler that stores the new user's Id as a string in a static field shared
 * process-wide. The field stays null until the first CurrentUserSetMessage is handled.
 */
using MediatR;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages.Authentication;

namespace EvriLix.Logging.Services;

public class CurrentUserReader : INotificationHandler<CurrentUserSetMessage>
{
    public static string? CurrentUserId;

    public Task Handle(CurrentUserSetMessage notification, CancellationToken cancellationToken)
    {
        CurrentUserId = notification.NewUser.Id.ToString();

        return Task.CompletedTask;
    }
}
