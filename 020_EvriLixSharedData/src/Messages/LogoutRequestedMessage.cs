/*
 * Notification carrying whether logout applies to all devices; the flag is fixed at construction.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages;

public class LogoutRequestedMessage(bool logOutFromAllDevices) : INotification
{
    public bool LogOutFromAllDevices { get; } = logOutFromAllDevices;
}
