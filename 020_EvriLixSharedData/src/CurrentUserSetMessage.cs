/*
 * MediatR notification carrying a required User that initializers must provide.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class CurrentUserSetMessage : INotification
{
    public required User NewUser { get; init; }
}
