using MediatR;

namespace EvriLix.Core.Settings.Notifications
{
    /// <summary>
    /// Setting loaded message.
    /// </summary>
    public class UserSettingsLoaded : INotification
    {
    }
}
