using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Helpers;
using EvriLix.Data;
using EvriLix.Data.Config;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models;
using EvriLix.Logging;

namespace EvriLix.Core.Settings
{
    /// <summary>
    /// What the app's and the tray's user settings managers have in common: the settings of the
    /// loaded user, read and changed here, and handed to the other process over its pipe. The tray
    /// keeps the settings in its files; the app hands each change it saves to the tray, which
    /// saves it and tells the app back.
    /// </summary>
    public abstract class UserSettingsManagerBase
    {
        private readonly IUserSettingsSyncService _userSettingsSyncService;

        /// <summary>
        /// User id 0 stands for no user: its defaults are read until a user's settings are loaded.
        /// </summary>
        protected UserSettings _userSettings = new UserSettings(0);

        protected UserSettingsManagerBase(IUserSettingsSyncService userSettingsSyncService)
        {
            _userSettingsSyncService = userSettingsSyncService;
        }

        /// <summary>
        /// The pipe of the other process, which is told of the changes while it serves it.
        /// </summary>
        protected abstract string GetPipeName();

        protected void UnloadUserSettings()
        {
            _userSettings = new UserSettings(0);
        }

        public bool AreSettingsLoaded()
        {
            return _userSettings.UserId != 0;
        }

        /// <summary>
        /// The app saves through the tray, which keeps the settings file.
        /// </summary>
        public Task Save()
        {
            return PushUserSettings();
        }

        /// <summary>
        /// The settings are held, not copied: a change to them stays until the next load.
        /// </summary>
        public UserSettings GetUserSettings()
        {
            return _userSettings;
        }

        public void SetUserSettings(UserSettings userSettings)
        {
            _userSettings = userSettings;
            OnUserSettingUpdated();
        }

        /// <summary>
        /// Only the tray retrieves the settings from the vault, and tells the app through
        /// <see cref="IUserSettingsClientSyncService.UserSettingsRetrieved"/>.
        /// </summary>
        public void UserSettingsRetrieved(int userId)
        {
        }

        public Guid GetActiveKeyChainId() => _userSettings.ActiveKeyChainId;

        public void SetActiveKeyChainId(Guid keyChainId)
        {
            _userSettings.ActiveKeyChainId = keyChainId;
            OnUserSettingUpdated();
        }

        public int GetAutoLockTimeoutMinutes() => _userSettings.AutoLockTimeoutMinutes;

        public Task SetAutoLockTimeoutMinutes(int minutes)
        {
            _userSettings.AutoLockTimeoutMinutes = minutes;
            return OnStorageValueUpdated();
        }

        public IEnumerable<Column> GetColumnsCollection() => _userSettings.Columns ?? Constants.COLUMNS_DEFAULT;

        public void SetColumnsCollection(IEnumerable<Column> columns, bool saveSettings = false)
        {
            _userSettings.Columns = columns.ToList();
            OnUserSettingUpdated(saveSettings);
        }

        public CopyOrMoveEnum GetCopyMoveSelection() => _userSettings.CopyMoveSelection;

        public Task SetCopyMoveSelection(CopyOrMoveEnum copyOrMove)
        {
            _userSettings.CopyMoveSelection = copyOrMove;
            return OnStorageValueUpdated();
        }

        public bool GetDownloadOffloadedInstantly() => _userSettings.DownloadOffloadedInstantly;

        public Task SetDownloadOffloadedInstantly(bool value)
        {
            _userSettings.DownloadOffloadedInstantly = value;
            return OnStorageValueUpdated();
        }

        public int GetFeedbackClosedCount() => _userSettings.FeedbackClosedCount;

        public void SetFeedbackClosedCount(int count)
        {
            _userSettings.FeedbackClosedCount = count;
            OnUserSettingUpdated();
        }

        public DateTime GetNextFeedbackTime() => _userSettings.NextFeedbackTime;

        public void SetLastFeedbackTime(DateTime time)
        {
            _userSettings.LastFeedbackTime = time;
            OnUserSettingUpdated();
        }

        /// <summary>
        /// The feedback form is next offered the given number of days or months from now.
        /// </summary>
        public void SetDelayFeedback(int delay, TimeInterval interval = TimeInterval.Days)
        {
            _userSettings.NextFeedbackTime = interval == TimeInterval.Months
                ? DateTime.Now.AddMonths(delay)
                : DateTime.Now.AddDays(delay);
            OnUserSettingUpdated();
        }

        public int GetLaunchCount() => _userSettings.LaunchCount;

        public void IncreaseLaunchCount(bool saveSettings = false)
        {
            _userSettings.LaunchCount++;
            OnUserSettingUpdated(saveSettings);
        }

        public bool GetIsFileAdded() => _userSettings.IsFileAdded;

        public void SetIsFileAdded(bool value)
        {
            _userSettings.IsFileAdded = value;
            OnUserSettingUpdated();
        }

        public bool GetIsMainSectionExpanded() => _userSettings.IsMainSectionExpanded;

        public void SetIsMainSectionExpanded(bool value)
        {
            _userSettings.IsMainSectionExpanded = value;
            OnUserSettingUpdated();
        }

        public bool GetIsSharedSectionExpanded() => _userSettings.IsSharedSectionExpanded;

        public void SetIsSharedSectionExpanded(bool value)
        {
            _userSettings.IsSharedSectionExpanded = value;
            OnUserSettingUpdated();
        }

        public bool GetIsOnboardingPassed() => _userSettings.IsOnboardingPassed;

        public void SetIsOnboardingPassed(bool value, bool saveSettings = false)
        {
            _userSettings.IsOnboardingPassed = value;
            OnUserSettingUpdated(saveSettings);
        }

        public bool GetIsOnboardingTipsAllowed() => _userSettings.IsOnboardingTipsAllowed;

        public IEnumerable<OnboardingItem> GetViewedOnboardingTips() => _userSettings.ViewedOnboardingTips ?? Enumerable.Empty<OnboardingItem>();

        /// <summary>
        /// A tip counts as viewed by its view and app version; the element it pointed at is not
        /// kept.
        /// </summary>
        public void AddViewedOnboardingItem(OnboardingItem item)
        {
            _userSettings.ViewedOnboardingTips ??= new List<OnboardingItem>();
            _userSettings.ViewedOnboardingTips.Add(new OnboardingItem { ViewName = item.ViewName, AppVersion = item.AppVersion });
            OnUserSettingUpdated();
        }

        public int GetLeftSidebarWidth() => _userSettings.LeftSidebarWidth;

        public void SetLeftSidebarWidth(int width, bool saveSettings = false)
        {
            _userSettings.LeftSidebarWidth = width;
            OnUserSettingUpdated(saveSettings);
        }

        public bool GetSidebarVisibility() => _userSettings.IsSidebarVisible;

        public FileExplorerViewMode GetViewMode() => _userSettings.ViewMode;

        public void SetViewMode(FileExplorerViewMode viewMode, bool saveSettings = false)
        {
            _userSettings.ViewMode = viewMode;
            OnUserSettingUpdated(saveSettings);
        }

        public IEnumerable<Locker> GetLocalLockers() => _userSettings.LocalLockers;

        public void SetLocalLockers(IEnumerable<Locker> lockers, bool saveSettings = false)
        {
            _userSettings.LocalLockers = lockers.ToList();
            OnUserSettingUpdated(saveSettings);
        }

        /// <summary>
        /// A locker that has no settings of its own gets the defaults.
        /// </summary>
        public LockerSettings GetLockerSettings(Guid lockerId)
        {
            return _userSettings.LockerSettings.TryGetValue(lockerId, out var lockerSettings)
                ? lockerSettings
                : new LockerSettings();
        }

        public void SetLockerSettings(Guid lockerId, LockerSettings lockerSettings, bool saveSettings = false)
        {
            _userSettings.LockerSettings[lockerId] = lockerSettings;
            OnUserSettingUpdated(saveSettings);
        }

        public LockerDestinationEnum GetLockerDestinationOption() => _userSettings.LockerDestinationOption;

        public Task SetLockerDestinationOption(LockerDestinationEnum destination, bool saveSettings = false)
        {
            _userSettings.LockerDestinationOption = destination;
            OnUserSettingUpdated(saveSettings);
            return Task.CompletedTask;
        }

        public CopyOrMoveEnum GetLockerOperationOption() => _userSettings.LockerOperationOption;

        public Task SetLockerOperationOption(CopyOrMoveEnum copyOrMove)
        {
            _userSettings.LockerOperationOption = copyOrMove;
            return OnStorageValueUpdated();
        }

        public bool GetNoConfirmationForLeaveLocker() => _userSettings.NoConfirmationForLeaveLocker;

        public void SetNoConfirmationForLeaveLocker(bool value)
        {
            _userSettings.NoConfirmationForLeaveLocker = value;
            OnUserSettingUpdated();
        }

        public bool GetNoConfirmationForShareRemoval() => _userSettings.NoConfirmationForShareRemoval;

        public void SetNoConfirmationForShareRemoval(bool value)
        {
            _userSettings.NoConfirmationForShareRemoval = value;
            OnUserSettingUpdated();
        }

        public bool GetWarnBeforeOpeningReadonlyLocker() => _userSettings.WarnBeforeOpeningReadonlyLocker;

        public Task SetWarnBeforeOpeningReadonlyLocker(bool value)
        {
            _userSettings.WarnBeforeOpeningReadonlyLocker = value;
            return OnStorageValueUpdated();
        }

        public bool GetShareStats() => _userSettings.ShareStats;

        public Task SetShareStats(bool value)
        {
            _userSettings.ShareStats = value;
            return OnStorageValueUpdated();
        }

        /// <summary>
        /// The stored list itself: callers copy it before they change it while they go through it.
        /// </summary>
        public IEnumerable<ShareNotificationData> GetShareNotifications() => _userSettings.ShareNotifications;

        public void AddShareNotification(ShareNotificationData notification, bool saveSettings = false)
        {
            _userSettings.ShareNotifications.Add(notification);
            OnUserSettingUpdated(saveSettings);
        }

        public void UpdateShareNotification(ShareNotificationData notification, ShareNotificationData updatedNotification, bool saveSettings = false)
        {
            var index = _userSettings.ShareNotifications.IndexOf(notification);
            if (index < 0)
            {
                return;
            }

            _userSettings.ShareNotifications[index] = updatedNotification;
            OnUserSettingUpdated(saveSettings);
        }

        public void RemoveShareNotification(ShareNotificationData notification, bool saveSettings = false)
        {
            _userSettings.ShareNotifications.Remove(notification);
            OnUserSettingUpdated(saveSettings);
        }

        public void RemoveShareNotifications(Guid itemId, NotificationType type, bool saveSettings = false)
        {
            _userSettings.ShareNotifications.RemoveAll(n => n.ItemId == itemId && n.Type == type);
            OnUserSettingUpdated(saveSettings);
        }

        /// <summary>
        /// Every change comes here. One that has to be synced is handed to the other process at
        /// once: through <paramref name="syncAction"/>, else the app hands its settings to the tray.
        /// Other changes go with the next one that is synced.
        /// </summary>
        protected virtual void OnUserSettingUpdated(bool hasToBeSynced = false, Action syncAction = null)
        {
            if (!hasToBeSynced)
            {
                return;
            }

            SyncUserSettings(syncAction ?? (() => _ = PushUserSettings()));
        }

        /// <summary>
        /// Runs the sync while the other process serves its pipe; while it does not, it loads the
        /// settings itself when it starts.
        /// </summary>
        protected void SyncUserSettings(Action syncAction)
        {
            if (!CommunicationHelper.IsOtherAppActive(GetPipeName()))
            {
                return;
            }

            try
            {
                syncAction();
            }
            catch (System.Exception e)
            {
                MelranexLoggerInitializer.GetInstance()?.Error("Failed to sync user settings", e);
            }
        }

        /// <summary>
        /// The settings that follow the user through the vault are handed on at every change.
        /// </summary>
        private Task OnStorageValueUpdated()
        {
            OnUserSettingUpdated(true);
            return Task.CompletedTask;
        }

        private async Task PushUserSettings()
        {
            if (_userSettingsSyncService is not IUserSettingsTraySyncService traySyncService || !AreSettingsLoaded())
            {
                return;
            }

            try
            {
                await traySyncService.UserSettingsUpdated(_userSettings);
            }
            catch (System.Exception e)
            {
                MelranexLoggerInitializer.GetInstance()?.Error("Failed to hand the user settings to the tray", e);
            }
        }
    }
}
