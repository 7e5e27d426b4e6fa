/*
 * Notification carrying the new User, which must be set when the message is created.
 */
using MediatR;
using EvriLix.Shared.Data.Models.Users;

namespace EvriLix.Shared.Data.Messages.Authentication;

public class CurrentUserSetMessage : INotification
{
    public required User NewUser { get; init; }
}
