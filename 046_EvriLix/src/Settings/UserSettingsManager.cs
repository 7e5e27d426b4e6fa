/*
 * Client-side settings manager, registered as a client singleton. It fetches a user's settings
 * through the tray sync service and keeps them in the inherited _userSettings field. The
 * multi-factor check is forwarded to the same service, and GetPipeName supplies a fixed pipe name.
 */
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Settings;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Settings
{
    [AppScope(Scope.Singleton, true, AppUsing.Client)]
    public class UserSettingsManager : UserSettingsManagerBase, IUserSettingsManager
    {
        private readonly IUserSettingsTraySyncService _userSettingsSyncService;

        public UserSettingsManager(IUserSettingsTraySyncService userSettingsSyncService)
            : base(userSettingsSyncService)
        {
            _userSettingsSyncService = userSettingsSyncService;
        }

        public async Task LoadUserSettings(int userId)
        {
            // The field is replaced only after the awaited call returns, so an exception leaves
            // the previous settings in place.
            _userSettings = await _userSettingsSyncService.LoadUserSettings(userId);
        }

        /// <summary>
        /// `new` hides the base method rather than overriding it, so calls through a
        /// UserSettingsManagerBase reference run the base version directly.
        /// </summary>
        public new void UnloadUserSettings()
        {
            base.UnloadUserSettings();
        }

        public Task<bool> IsMultiFactorAuthenticationEnabled()
        {
            return _userSettingsSyncService.IsMultiFactorAuthenticationEnabled();
        }

        protected override string GetPipeName()
        {
            return "evrilix-systray/routing-ipc";
        }
    }
}
