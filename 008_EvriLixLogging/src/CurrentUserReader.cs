/*
 * Stores the user from each CurrentUserSetMessage notification in static string fields that any
 * code can read; both stay null until the first notification arrives.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Shared.Data;

namespace EvriLix.Logging;

public class CurrentUserReader : INotificationHandler<CurrentUserSetMessage>
{
    public static string? CurrentUserId;
    public static string? CurrentUserUuid;

    public Task Handle(CurrentUserSetMessage notification, CancellationToken cancellationToken)
    {
        CurrentUserId = notification.NewUser.Id.ToString();
        CurrentUserUuid = notification.NewUser.Uuid.ToString();
        return Task.CompletedTask;
    }
}
