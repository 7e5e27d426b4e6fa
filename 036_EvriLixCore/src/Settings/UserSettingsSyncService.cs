using EvriLix.Core.Contracts;

namespace EvriLix.Core.Settings
{
    /// <summary>
    /// The base of the app's and the tray's settings sync services: each serves the other process
    /// from this process's user settings manager.
    /// </summary>
    public abstract class UserSettingsSyncService : IUserSettingsSyncService
    {
        protected readonly IUserSettingsManager UserSettingsManager;

        protected UserSettingsSyncService(IUserSettingsManager userSettingsManager)
        {
            UserSettingsManager = userSettingsManager;
        }
    }
}
