/*
 * Notification carrying a required executable path that is set once, at creation.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages.Update;

public class AppUpdateShutdownRequestedMessage : INotification
{
    public required string ExePath { get; init; }
}
