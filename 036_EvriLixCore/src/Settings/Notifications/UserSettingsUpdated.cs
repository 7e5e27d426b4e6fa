using MediatR;

namespace EvriLix.Core.Settings.Notifications
{
    /// <summary>
    /// Setting updated message.
    /// </summary>
    public class UserSettingsUpdated : INotification
    {
    }
}
