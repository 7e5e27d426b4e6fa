/*
 * Exposes the tray's user settings over gRPC so the other process can load, read and replace them,
 * passing each call on to the settings manager.
 */
using System.ServiceModel;
using EvriLix.Core.Contracts;
using EvriLix.Core.Settings;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Tray.Events.UserSettings;
using Melranex.Communication.Ipc.Annotations;
using System.Threading.Tasks;

namespace EvriLix.SysTray.Services.Settings
{
    public class UserSettingsTraySyncService : UserSettingsSyncService, IGrpcService<IUserSettingsTraySyncService>, IUserSettingsTraySyncService
    {
        private readonly IUserSettingsManager _userSettingsManager;
        public UserSettingsTraySyncService(IUserSettingsManager userSettingsManager)
            : base(userSettingsManager)
        {
            _userSettingsManager = userSettingsManager;
        }

        public async Task<UserSettings> LoadUserSettings(int userId)
        {
            // The manager's load is awaited first, so the returned object is the settings it holds
            // afterwards: blank ones for user id 0 or for an unreadable file.
            await _userSettingsManager.LoadUserSettings(userId);
            return _userSettingsManager.GetUserSettings();
        }

        public UserSettings GetUserSettings()
        {
            return _userSettingsManager.GetUserSettings();
        }

        public Task<bool> IsMultiFactorAuthenticationEnabled()
        {
            // The manager's task is returned directly, so its errors reach the remote caller.
            return _userSettingsManager.IsMultiFactorAuthenticationEnabled();
        }

        /// <summary>
        /// The app's settings replace the tray's, which then saves them and tells the app back.
        /// </summary>
        public Task UserSettingsUpdated(UserSettings userSettings)
        {
            _userSettingsManager.SetUserSettings(userSettings);
            return Task.CompletedTask;
        }
    }
}
