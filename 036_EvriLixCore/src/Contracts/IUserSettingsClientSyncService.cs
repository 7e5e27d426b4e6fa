using System.Threading.Tasks;
using EvriLix.Core.Settings;
using EvriLix.Data;

namespace EvriLix.Core.Contracts
{
    /// <summary>
    /// The app's side of the user settings as the tray reaches it over IPC: the tray tells the app
    /// when the settings were loaded, changed or retrieved from the vault.
    /// </summary>
    public interface IUserSettingsClientSyncService : IUserSettingsSyncService
    {
        Task UserSettingsLoaded(UserSettings userSettings);
        Task UserSettingsUpdated();
        Task UserSettingsRetrieved(int userId);
    }
}
