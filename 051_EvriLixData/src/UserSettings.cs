using System;
using System.Collections.Generic;
using EvriLix.Core.Contracts;
using EvriLix.Data.Attributes;
using EvriLix.Data.Config;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models;

namespace EvriLix.Data
{
    /// <summary>
    /// One user's settings, stored as JSON per user by the tray and handed to the app over IPC.
    /// The settings marked with <see cref="StorageValueAttribute"/> (those with a key in the
    /// user's key-value storage) also follow the user to other computers through the vault.
    /// </summary>
    public class UserSettings
    {
        public UserSettings(int userId)
        {
            UserId = userId;
        }

        public int UserId { get; set; }

        public Guid ActiveKeyChainId { get; set; }

        [StorageValue("auto_lock_timeout_minutes")]
        public int AutoLockTimeoutMinutes { get; set; } = Constants.AutoLockDefaultMinutes;

        /// <summary>
        /// Null until the user changes the explorer's columns: the default columns stand.
        /// </summary>
        public List<Column> Columns { get; set; }

        [StorageValue("copy_move_selection")]
        public CopyOrMoveEnum CopyMoveSelection { get; set; }

        [StorageValue("download_offloaded_instantly")]
        public bool DownloadOffloadedInstantly { get; set; }

        [StorageValue(StorageValueKeys.FEEDBACK_CLOSED_COUNT_STORAGE_KEY)]
        public int FeedbackClosedCount { get; set; }

        [StorageValue(StorageValueKeys.NEXT_FEEDBACK_TIME_STORAGE_KEY)]
        public DateTime NextFeedbackTime { get; set; }

        [StorageValue(StorageValueKeys.LAST_FEEDBACK_TIME_STORAGE_KEY)]
        public DateTime LastFeedbackTime { get; set; }

        [StorageValue(StorageValueKeys.LAUNCHED_COUNT_STORAGE_KEY)]
        public int LaunchCount { get; set; }

        [StorageValue(StorageValueKeys.IS_FILE_ADDED_STORAGE_KEY)]
        public bool IsFileAdded { get; set; }

        public bool IsMainSectionExpanded { get; set; } = true;

        public bool IsSharedSectionExpanded { get; set; } = true;

        [StorageValue(Constants.IsOnboardingPassedStorageKey)]
        public bool IsOnboardingPassed { get; set; }

        [StorageValue(Constants.IsOnboardingTipsAllowedStorageKey)]
        public bool IsOnboardingTipsAllowed { get; set; }

        [StorageValue(Constants.ViewedOnboardingTipStorageKey)]
        public List<OnboardingItem> ViewedOnboardingTips { get; set; } = new List<OnboardingItem>();

        public int LeftSidebarWidth { get; set; }

        public bool IsSidebarVisible { get; set; } = true;

        [StorageValue(StorageValueKeys.VIEW_MODE_STORAGE_KEY)]
        public FileExplorerViewMode ViewMode { get; set; }

        public List<Locker> LocalLockers { get; set; } = new List<Locker>();

        public Dictionary<Guid, LockerSettings> LockerSettings { get; set; } = new Dictionary<Guid, LockerSettings>();

        [StorageValue("locker_destination_option")]
        public LockerDestinationEnum LockerDestinationOption { get; set; }

        [StorageValue("locker_operation_option")]
        public CopyOrMoveEnum LockerOperationOption { get; set; }

        public bool NoConfirmationForLeaveLocker { get; set; }

        public bool NoConfirmationForShareRemoval { get; set; }

        [StorageValue("warn_before_opening_readonly_locker")]
        public bool WarnBeforeOpeningReadonlyLocker { get; set; } = true;

        [StorageValue("share_stats")]
        public bool ShareStats { get; set; }

        public List<ShareNotificationData> ShareNotifications { get; set; } = new List<ShareNotificationData>();
    }
}
