/*
 * MediatR notification whose single flag the constructor fixes; it cannot change afterwards.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class LogoutRequestedMessage : INotification
{
    public LogoutRequestedMessage(bool logOutFromAllDevices)
    {
        LogOutFromAllDevices = logOutFromAllDevices;
    }

    public bool LogOutFromAllDevices { get; }
}
