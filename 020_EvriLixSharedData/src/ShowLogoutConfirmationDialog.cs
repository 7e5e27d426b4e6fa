/*
 * Notification with a flag the constructor fixes; object initializers must still set the inherited
 * required PublishStrategy.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class ShowLogoutConfirmationDialog : CustomPublisherNotification
{
    public ShowLogoutConfirmationDialog(bool logoutFromAllDevices)
    {
        LogoutFromAllDevices = logoutFromAllDevices;
    }

    public bool LogoutFromAllDevices { get; }
}
