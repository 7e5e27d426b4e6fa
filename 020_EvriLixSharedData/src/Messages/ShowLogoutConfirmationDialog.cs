/*
 * Carries the all-devices flag fixed at construction, plus the required PublishStrategy it
 * inherits.
 */
namespace EvriLix.Shared.Data.Messages;

public class ShowLogoutConfirmationDialog(bool logoutFromAllDevices) : CustomPublisherNotification
{
    public bool LogoutFromAllDevices { get; } = logoutFromAllDevices;
}
