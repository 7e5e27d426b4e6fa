/*
 * Keeps machine-wide settings in one static in-memory object backed by a JSON file in the app data
 * folder, and announces changes through the SettingsUpdated event. LoadGlobalSettings reads or
 * creates the file and refreshes enabled autostart registry entries. When IsMainApp is false, it
 * also re-checks the app version, which may re-roll the update channel. The toast, log clean-up
 * and lockers location getters load on demand, and their setters change one field and write the
 * whole object back through SaveGlobalSettings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Registry;
using EvriLix.Core.Settings.Enums;
using EvriLix.Data;
using EvriLix.Data.Enums;
using EvriLix.SystemBase;
using Newtonsoft.Json;
using EvriLix.Logging.Interfaces;
using EvriLix.Logging;
using EvriLix.Logging.Enums;

namespace EvriLix.Core.Settings
{
    public static class SettingsManager
    {
        private static readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        /// <summary>
        /// Denotes if the Setting is loaded from the EvriLix main app.
        /// </summary>
        public static bool IsMainApp { get; set; } = true;

        /// <summary>
        /// Denotes if the main app is locked or unlocked by the user.
        /// </summary>
        public static bool IsMainAppLocked { get; set; } = true;

        /// <summary>
        /// The SettingsUpdated event is fired when there's changes we need to account for
        /// </summary>
        public static event EventHandler<SettingsUpdateType> SettingsUpdated;

        /// <summary>
        /// The cloud locker path for the logged in user
        /// </summary>
        public static string CloudLockerPath { get; private set; }

        /*
         * Global Settings
         */

        /// <summary>
        /// Settings that are unaffected by logged in users
        /// </summary>
        private static GlobalSettings _globalSettings { get; set; }

        public static GlobalSettings GlobalSettings => _globalSettings;

        public static UpdateChannel GetUpdateChannel()
        {
            // Unlike the other getters, this one does not load on demand, so LoadGlobalSettings
            // must have run first. A missing channel is rolled once and saved so later calls
            // return the same channel; if the save fails, the channel stays only in memory.
            if (_globalSettings.UpdateChannel == null)
            {
                _globalSettings.UpdateChannel = RollUpdateChannel();

                _ = SaveGlobalSettings();
            }

            return _globalSettings.UpdateChannel!.Value;
        }

        public static bool GetShowAppUpdatedToast()
        {
            // A null flag also triggers a reload, and each reload re-runs the registry refresh and
            // raises GlobalLoaded. If the flag is still null afterwards, the toast is not shown.
            if (_globalSettings?.ShouldShowAppUpdatedToast is null)
            {
                LoadGlobalSettings();
            }

            return _globalSettings?.ShouldShowAppUpdatedToast ?? false;
        }

        public static void SetShowAppUpdatedToast(bool value)
        {
            // Needs settings already loaded. The save result is ignored, so a failed write keeps
            // the change only in memory.
            _globalSettings.ShouldShowAppUpdatedToast = value;
            _ = SaveGlobalSettings();
        }

        /// <summary>
        /// True until the tray has cleared the old logs once.
        /// </summary>
        public static bool GetShouldCleanUpLogs()
        {
            if (_globalSettings?.ShouldCleanUpLogs is null)
            {
                LoadGlobalSettings();
            }

            // Defaults to true, so a missing flag means the logs still need clearing.
            return _globalSettings?.ShouldCleanUpLogs ?? true;
        }

        public static void SetShouldCleanUpLogs(bool value)
        {
            _globalSettings.ShouldCleanUpLogs = value;
            _ = SaveGlobalSettings();
        }

        /// <summary>
        /// Each user gets a subfolder named by their numeric id, e.g. user 42 maps to
        /// CloudLockers\42 in the lockers folder.
        /// </summary>
        public static void SetCloudLockerPath(int userId) => CloudLockerPath = IO.PathCombine(GetLockersFolderPath(), "CloudLockers", userId.ToString());

        /// <summary>
        /// The folder that holds the Lockers folder: the parent of the default locker path until
        /// the user moves the lockers.
        /// </summary>
        public static string GetLockersLocation()
        {
            if (_globalSettings is null)
            {
                LoadGlobalSettings();
            }

            // A null LockersLocation falls back to the folder that contains
            // PathConstants.DefaultLockerPath.
            return _globalSettings?.LockersLocation ?? IO.GetDirectoryName(PathConstants.DefaultLockerPath);
        }

        /// <summary>
        /// Appends the Lockers folder name to the location above, so this call may load the
        /// settings file.
        /// </summary>
        public static string GetLockersFolderPath() => IO.PathCombine(GetLockersLocation(), PathConstants.LockersFolder);

        public static void SetLockersLocation(string lockersLocation)
        {
            if (_globalSettings is null)
            {
                LoadGlobalSettings();
            }

            // After this save, the next GetLockersLocation returns the new folder. CloudLockerPath
            // keeps its old value until SetCloudLockerPath runs again.
            _globalSettings.LockersLocation = lockersLocation;
            _ = SaveGlobalSettings();
        }

        public static Result<GlobalSettings> LoadGlobalSettings()
        {
            Result<GlobalSettings> globalSettingsResult = GetGlobalSettingsFromFile();

            // Value is taken before Success is checked, so even a failed read replaces the
            // in-memory settings.
            _globalSettings = globalSettingsResult.Value;

            if (!IsMainApp)
            {
                // Only processes that are not the main app run the version check, which may change
                // the channel and the toast flag, and which saves every time.
                ReRollUpdateChannelOnAppUpdated();
            }

            UpdateEvriLixAutoStart();

            UpdateSystrayAutoStart();

            // Raised on every load, including after a failed read.
            TriggerSettingsUpdatedEvent(SettingsUpdateType.GlobalLoaded);

            return globalSettingsResult.Success 
                ? Result.Ok(globalSettingsResult.Value) 
                : Result.Fail<GlobalSettings>(globalSettingsResult.Error);
        }

        /// <summary>
        /// Any exception, including a NullReferenceException when settings were never loaded,
        /// becomes a failed result carrying its message instead of escaping.
        /// </summary>
        public static Result<GlobalSettings> SaveGlobalSettings()
        {
            try
            {
                // Only these fields reach the file, so a property added to GlobalSettings is
                // not saved unless it is copied here too.
                Result saveResult = SaveGlobalSettingsToFile(
                    new GlobalSettings
                    {
                        CurrentAppVersion = _globalSettings.CurrentAppVersion,
                        ShouldShowAppUpdatedToast = _globalSettings.ShouldShowAppUpdatedToast,
                        UpdateChannel = _globalSettings.UpdateChannel,
                        ShouldCleanUpLogs = _globalSettings.ShouldCleanUpLogs,
                        LockersLocation = _globalSettings.LockersLocation,
                        DropboxApiKey = _globalSettings.DropboxApiKey,
                        DropboxApiSecret = _globalSettings.DropboxApiSecret,
                        DropboxRedirectUrl = _globalSettings.DropboxRedirectUrl,
                        GoogleDriveClientId = _globalSettings.GoogleDriveClientId,
                        GoogleDriveClientSecret = _globalSettings.GoogleDriveClientSecret,
                        GoogleDriveRedirectUrl = _globalSettings.GoogleDriveRedirectUrl,
                        ExtensionCategories = _globalSettings.ExtensionCategories
                    });

                if (!(saveResult?.Success ?? false))
                {
                    return Result.Fail<GlobalSettings>(saveResult?.Error);
                }

                // Listeners are told only after the file write succeeded.
                TriggerSettingsUpdatedEvent(SettingsUpdateType.GlobalUpdated);

                return Result.Ok<GlobalSettings>();
            }
            catch (System.Exception e)
            {
                return Result.Fail<GlobalSettings>(e.Message);
            }
        }

        private static Result<GlobalSettings> GetGlobalSettingsFromFile()
        {
            try
            {
                // On first use, the app data folder and a file holding default settings are
                // created, so the read below always finds a file.
                if (!File.Exists(PathConstants.GlobalSettingsPath))
                {
                    if (!IO.DirectoryExists(PathConstants.AppDataPath))
                    {
                        IO.CreateDirectory(PathConstants.AppDataPath);
                    }

                    using StreamWriter streamWriter = File.CreateText(PathConstants.GlobalSettingsPath);

                    var serializer = new JsonSerializer();
                    serializer.Serialize(streamWriter, new GlobalSettings());
                }

                // The writer above is a using declaration scoped to the if block, so it is flushed
                // and closed before this read.
                string text = File.ReadAllText(PathConstants.GlobalSettingsPath);
                GlobalSettings jsonSetting = JsonConvert.DeserializeObject<GlobalSettings>(text);

                // A file holding just the JSON null literal deserializes to null and is replaced
                // by defaults.
                return Result.Ok(jsonSetting ?? new GlobalSettings());
            }
            catch (System.Exception e)
            {
                _logger?.Error("Failed to get global app settings", e, MelranexLoggerScope.NL);

                // The error is logged and returned together with a fresh GlobalSettings, so a
                // failed read is paired with default values.
                return Result.Fail<GlobalSettings>(e.Message, new GlobalSettings());
            }
        }

        private static Result SaveGlobalSettingsToFile(GlobalSettings newSettings)
        {
            try
            {
                if (!IO.DirectoryExists(PathConstants.AppDataPath))
                {
                    IO.CreateDirectory(PathConstants.AppDataPath);
                }


                if (IO.FileExists(PathConstants.GlobalSettingsPath))
                {
                    // Attributes such as read-only are reset first, since File.CreateText cannot
                    // overwrite a read-only file.
                    IO.SetAttributes(PathConstants.GlobalSettingsPath, FileAttributes.Normal);
                }

                using StreamWriter streamWriter = File.CreateText(PathConstants.GlobalSettingsPath);

                var serializer = new JsonSerializer();
                // A further copy is built here: the version, toast flag and channel go through the
                // constructor and the rest through initializers. A new field must therefore be
                // added here as well as in SaveGlobalSettings.
                var settings = new GlobalSettings(
                        newSettings.CurrentAppVersion,
                        newSettings.ShouldShowAppUpdatedToast,
                        newSettings.UpdateChannel)
                {
                    ShouldCleanUpLogs = newSettings.ShouldCleanUpLogs,
                    LockersLocation = newSettings.LockersLocation,
                    DropboxApiKey = newSettings.DropboxApiKey,
                    DropboxApiSecret = newSettings.DropboxApiSecret,
                    DropboxRedirectUrl = newSettings.DropboxRedirectUrl,
                    GoogleDriveClientId = newSettings.GoogleDriveClientId,
                    GoogleDriveClientSecret = newSettings.GoogleDriveClientSecret,
                    GoogleDriveRedirectUrl = newSettings.GoogleDriveRedirectUrl,
                    ExtensionCategories = newSettings.ExtensionCategories
                };

                serializer.Serialize(streamWriter, settings);

                return Result.Ok();
            }
            catch (System.Exception e)
            {
                _logger?.Error("Failed to save global app settings", e, MelranexLoggerScope.NL);

                return Result.Fail(e.Message);
            }
        }

        public static string GetAppVersion()
        {
            try
            {
                return ApplicationSettings.AssemblyVersion.ToString();
            }
            catch
            {
                // Used when the assembly version cannot be read, so callers such as the version
                // check still get a parsable string.
                return "1.0.0.0";
            }
        }

        private static void UpdateEvriLixAutoStart()
        {
            try
            {
                // Only an autostart entry that is already enabled is refreshed; a disabled one
                // stays off. Registry errors are logged, not thrown.
                if (!RegistryService.EvriLixAutoStartEnabled())
                {
                    return;
                }

                RegistryService.UpdateEvriLixAutoStart();
            }
            catch (System.Exception e)
            {
                _logger?.Error("Failed writing to registry", e, MelranexLoggerScope.NL);
            }
        }

        private static void UpdateSystrayAutoStart()
        {
            try
            {
                if (!RegistryService.SystrayAutoStartEnabled())
                {
                    return;
                }

                RegistryService.UpdateSystrayAutoStart();
            }
            catch (System.Exception e)
            {
                _logger?.Error("Failed writing to registry", e, MelranexLoggerScope.NL);
            }
        }

        public static void ToggleAutoStart(bool mainAppAutoStart, bool systrayAppAutoStart)
        {
            try
            {
                // There are three outcomes. If both flags are true, the main app is off and the
                // tray app is on. If only the main flag is true, the main app is on and the tray
                // is off. Anything else, including tray only, turns both off. So (true, true)
                // starts only the tray app.
                if (mainAppAutoStart && systrayAppAutoStart)
                {
                    RegistryService.ToggleAppAutoStart(false);
                    RegistryService.ToggleSysTrayAppAutoStart(true);
                }
                else if (mainAppAutoStart)
                {
                    RegistryService.ToggleAppAutoStart(true);
                    RegistryService.ToggleSysTrayAppAutoStart(false);
                }
                else
                {
                    RegistryService.ToggleAppAutoStart(false);
                    RegistryService.ToggleSysTrayAppAutoStart(false);
                }
            }
            catch (System.Exception e)
            {
                _logger?.Error("Failed writing to registry", e, MelranexLoggerScope.NL);
            }
        }

        /// <summary>
        /// Fires the <see cref="SettingsUpdated"/> event - a combination of all the local and global settings combined.
        /// </summary>
        /// <param name="settingsUpdateType"></param>
        public static void TriggerSettingsUpdatedEvent(SettingsUpdateType settingsUpdateType)
        {
            try
            {
                // The sender is null because the class is static. An exception from one handler
                // stops the handlers after it in the invocation list, and it is logged at Info
                // level with its message only.
                SettingsUpdated?.Invoke(null, settingsUpdateType);
            }
            catch (System.Exception e)
            {
                _logger.Info("Error while invoking SettingsUpdated: " + e.Message, MelranexLoggerScope.NL);
            }
        }

        /// <summary>
        /// Once-per-updated-upon-startup roll that determines the update channel
        /// </summary>
        private static void ReRollUpdateChannelOnAppUpdated()
        {
            var currentVersionValue = GetAppVersion();
            // Both version strings go through the Version constructor, which throws on text it
            // cannot parse; nothing in this method or in LoadGlobalSettings catches that.
            var currentVersion = new Version(currentVersionValue);

            // A missing stored version is set to the running one first, so a first run is not
            // treated as an upgrade.
            if (string.IsNullOrWhiteSpace(_globalSettings.CurrentAppVersion))
            {
                _globalSettings.CurrentAppVersion = currentVersionValue;
            }

            var versionSettings = new Version(_globalSettings.CurrentAppVersion);

            // CompareToRelease, an extension, decides whether the channel is re-rolled, while the
            // plain comparison below decides the version and toast update.
            var releaseUpgraded = versionSettings.CompareToRelease(currentVersion) < 0;

            if (releaseUpgraded)
                _globalSettings.UpdateChannel = RollUpdateChannel();

            var upGraded = versionSettings < currentVersion;

            // For example, a stored version lower than the running one records the running version
            // and turns the toast on, so the next GetShowAppUpdatedToast returns true.
            if (upGraded)
            {
                _globalSettings.CurrentAppVersion = currentVersionValue;
                _globalSettings.ShouldShowAppUpdatedToast = true;
            }

            // Saved on every call, even when nothing changed.
            _ = SaveGlobalSettings();
        }

        private static UpdateChannel RollUpdateChannel()
        {
            var randomizer = new Random();
            // Enum.GetValues returns the members sorted by value, so the loop checks thresholds
            // from the smallest up.
            IEnumerable<UpdateChannel> values = Enum.GetValues(typeof(UpdateChannel)).Cast<UpdateChannel>();
            int roll = randomizer.Next(0, 100);

            foreach (UpdateChannel updateChannel in values)
            {
                // Each member's numeric value acts as a cumulative upper bound on a roll of 0 to
                // 99. With members valued 10 and 100, a roll of 7 picks the first and a roll of 42
                // picks the second; a roll at or above every value falls through to Stable.
                if (roll < (int)updateChannel)
                    return updateChannel;
            }

            return UpdateChannel.Stable;
        }
    }
}
