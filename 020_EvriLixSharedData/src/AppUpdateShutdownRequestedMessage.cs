/*
 * MediatR notification carrying one required executable path, which every object initializer must
 * supply.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class AppUpdateShutdownRequestedMessage : INotification
{
    public required string ExePath { get; init; }
}
