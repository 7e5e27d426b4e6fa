using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.UserSettings
{
    /// <summary>
    /// The user's settings were changed and are to be saved and synced.
    /// </summary>
    public class UserSettingsUpdated : MediatorNotification
    {
    }
}
