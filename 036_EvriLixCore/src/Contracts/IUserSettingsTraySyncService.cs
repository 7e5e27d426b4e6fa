using System.Threading.Tasks;
using EvriLix.Core.Settings;
using EvriLix.Data;

namespace EvriLix.Core.Contracts
{
    /// <summary>
    /// The tray's user settings as the app reaches them over IPC: the tray loads and keeps the
    /// settings, the app asks for them and hands it the changes it saves.
    /// </summary>
    public interface IUserSettingsTraySyncService : IUserSettingsSyncService
    {
        Task<UserSettings> LoadUserSettings(int userId);
        UserSettings GetUserSettings();
        Task<bool> IsMultiFactorAuthenticationEnabled();
        Task UserSettingsUpdated(UserSettings userSettings);
    }
}
