using System.Collections.Generic;
using EvriLix.Data.Enums;

namespace EvriLix.Core.Settings
{
    /// <summary>
    /// The settings that hold for every user of this machine, kept in GlobalSettings.json.
    /// </summary>
    public class GlobalSettings
    {
        public GlobalSettings()
        {
        }

        public GlobalSettings(string currentAppVersion, bool? shouldShowAppUpdatedToast, UpdateChannel? updateChannel)
        {
            CurrentAppVersion = currentAppVersion;
            ShouldShowAppUpdatedToast = shouldShowAppUpdatedToast;
            UpdateChannel = updateChannel;
        }

        /// <summary>
        /// The version that last ran, to tell an update or a downgrade at the next start.
        /// </summary>
        public string CurrentAppVersion { get; set; }

        public bool? ShouldShowAppUpdatedToast { get; set; }

        /// <summary>
        /// Rolled once and kept, so a machine stays on its update channel.
        /// </summary>
        public UpdateChannel? UpdateChannel { get; set; }

        /// <summary>
        /// Unset until the tray has cleared the native core's logs of old versions once.
        /// </summary>
        public bool? ShouldCleanUpLogs { get; set; }

        /// <summary>
        /// Unset until the user moves the lockers; see SettingsManager.GetLockersLocation.
        /// </summary>
        public string LockersLocation { get; set; }

        /// <summary>
        /// The Dropbox and Google Drive apps that a locker is shared through: their keys and the
        /// addresses their sign-in returns to.
        /// </summary>
        public GlobalSetting<string> DropboxApiKey { get; set; } = new GlobalSetting<string>();

        public GlobalSetting<string> DropboxApiSecret { get; set; } = new GlobalSetting<string>();

        public GlobalSetting<string> DropboxRedirectUrl { get; set; } = new GlobalSetting<string>();

        public GlobalSetting<string> GoogleDriveClientId { get; set; } = new GlobalSetting<string>();

        public GlobalSetting<string> GoogleDriveClientSecret { get; set; } = new GlobalSetting<string>();

        public GlobalSetting<string> GoogleDriveRedirectUrl { get; set; } = new GlobalSetting<string>();

        /// <summary>
        /// Each category's extensions, without their dot; unset, every file is "other".
        /// </summary>
        public GlobalSetting<IDictionary<string, string[]>> ExtensionCategories { get; set; } = new GlobalSetting<IDictionary<string, string[]>>();
    }
}
