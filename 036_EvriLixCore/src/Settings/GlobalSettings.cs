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
    }
}
