using EvriLix.Data.Attributes;
using EvriLix.Data.Enums;

namespace EvriLix.Data
{
    /// <summary>
    /// One user's settings, stored as JSON per user by the tray and handed to the app over IPC.
    /// The settings marked with <see cref="StorageValueAttribute"/> (those that the settings
    /// manager sets asynchronously) also follow the user to other computers through the vault.
    /// </summary>
    public class UserSettings
    {
        public UserSettings(int userId)
        {
            UserId = userId;
        }

        public int UserId { get; set; }

        [StorageValue("auto_lock_timeout_minutes")]
        public int AutoLockTimeoutMinutes { get; set; }

        [StorageValue("copy_move_selection")]
        public CopyOrMoveEnum CopyMoveSelection { get; set; }

        [StorageValue("download_offloaded_instantly")]
        public bool DownloadOffloadedInstantly { get; set; }

        [StorageValue("locker_destination_option")]
        public LockerDestinationEnum LockerDestinationOption { get; set; }

        [StorageValue("locker_operation_option")]
        public CopyOrMoveEnum LockerOperationOption { get; set; }

        [StorageValue("warn_before_opening_readonly_locker")]
        public bool WarnBeforeOpeningReadonlyLocker { get; set; }

        [StorageValue("share_stats")]
        public bool ShareStats { get; set; }
    }
}
