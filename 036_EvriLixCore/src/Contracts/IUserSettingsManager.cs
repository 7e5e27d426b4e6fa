using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Data;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models;

namespace EvriLix.Core.Contracts
{
    /// <summary>
    /// The signed-in user's settings: loaded per user, read and changed here, kept in step between
    /// the app and the tray. A setter's <c>saveSettings</c> saves the change and hands it to the
    /// other process.
    /// </summary>
    public interface IUserSettingsManager
    {
        Task LoadUserSettings(int userId);

        void UnloadUserSettings();

        bool AreSettingsLoaded();

        Task Save();

        UserSettings GetUserSettings();

        void UserSettingsRetrieved(int userId);

        Task<bool> IsMultiFactorAuthenticationEnabled();

        Guid GetActiveKeyChainId();

        void SetActiveKeyChainId(Guid keyChainId);

        int GetAutoLockTimeoutMinutes();

        Task SetAutoLockTimeoutMinutes(int minutes);

        IEnumerable<Column> GetColumnsCollection();

        void SetColumnsCollection(IEnumerable<Column> columns, bool saveSettings = false);

        CopyOrMoveEnum GetCopyMoveSelection();

        Task SetCopyMoveSelection(CopyOrMoveEnum copyOrMove);

        bool GetDownloadOffloadedInstantly();

        Task SetDownloadOffloadedInstantly(bool value);

        int GetFeedbackClosedCount();

        void SetFeedbackClosedCount(int count);

        DateTime GetNextFeedbackTime();

        void SetLastFeedbackTime(DateTime time);

        void SetDelayFeedback(int delay, TimeInterval interval = TimeInterval.Days);

        int GetLaunchCount();

        void IncreaseLaunchCount(bool saveSettings = false);

        bool GetIsFileAdded();

        void SetIsFileAdded(bool value);

        bool GetIsMainSectionExpanded();

        void SetIsMainSectionExpanded(bool value);

        bool GetIsSharedSectionExpanded();

        void SetIsSharedSectionExpanded(bool value);

        bool GetIsOnboardingPassed();

        void SetIsOnboardingPassed(bool value, bool saveSettings = false);

        bool GetIsOnboardingTipsAllowed();

        IEnumerable<OnboardingItem> GetViewedOnboardingTips();

        void AddViewedOnboardingItem(OnboardingItem item);

        int GetLeftSidebarWidth();

        void SetLeftSidebarWidth(int width, bool saveSettings = false);

        bool GetSidebarVisibility();

        FileExplorerViewMode GetViewMode();

        void SetViewMode(FileExplorerViewMode viewMode, bool saveSettings = false);

        IEnumerable<Locker> GetLocalLockers();

        void SetLocalLockers(IEnumerable<Locker> lockers, bool saveSettings = false);

        LockerSettings GetLockerSettings(Guid lockerId);

        void SetLockerSettings(Guid lockerId, LockerSettings lockerSettings, bool saveSettings = false);

        LockerDestinationEnum GetLockerDestinationOption();

        Task SetLockerDestinationOption(LockerDestinationEnum destination, bool saveSettings = false);

        CopyOrMoveEnum GetLockerOperationOption();

        Task SetLockerOperationOption(CopyOrMoveEnum copyOrMove);

        bool GetNoConfirmationForLeaveLocker();

        void SetNoConfirmationForLeaveLocker(bool value);

        bool GetNoConfirmationForShareRemoval();

        void SetNoConfirmationForShareRemoval(bool value);

        bool GetWarnBeforeOpeningReadonlyLocker();

        Task SetWarnBeforeOpeningReadonlyLocker(bool value);

        bool GetShareStats();

        Task SetShareStats(bool value);

        IEnumerable<ShareNotificationData> GetShareNotifications();

        void AddShareNotification(ShareNotificationData notification, bool saveSettings = false);

        void UpdateShareNotification(ShareNotificationData notification, ShareNotificationData updatedNotification, bool saveSettings = false);

        void RemoveShareNotification(ShareNotificationData notification, bool saveSettings = false);

        void RemoveShareNotifications(Guid itemId, NotificationType type, bool saveSettings = false);
    }
}
