/*
 * Notification reporting the init outcome; IsSuccessful is false when it is not set.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages;

public class InitChainFinishedMessage : INotification
{
    public bool IsSuccessful { get; init; }
}
