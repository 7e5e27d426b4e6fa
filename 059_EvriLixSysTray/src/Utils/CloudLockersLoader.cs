/*
 * Finds every directory ending in ".locker" under the cloud locker folder, deletes the empty ones
 * and registers each remaining locker that is not already a recent as a recent for the signed-in
 * user. For each candidate, the config in its encrypted folder is read and turned into a Recent
 * marked as cloud-synced. Each Recent is then wired to this class's two static events. All
 * additions are saved together at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Helpers;
using EvriLix.Core.LockerConfig;
using EvriLix.Core.Settings;
using EvriLix.Core.Settings.Enums;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Enums;
using EvriLix.FileSystem.Structure.Locker;
using EvriLix.Logging.Interfaces;
using EvriLix.SharedLib;
using EvriLix.Data.Config;

namespace EvriLix.SysTray.Utils
{
    public static class CloudLockersLoader
    {
        /// <summary>
        /// Wiring a Recent copies the handlers subscribed to these events at that moment, so a
        /// handler added here later does not reach Recents that were wired earlier.
        /// </summary>
        public static event EventHandler StatusChanged;
        public static event EventHandler SyncProgressChanged;

        public static void LoadCloudLockers(
            CurrentUser currentUser,
            ILocalConfigurationStorage configurationStorage,
            SettingsUpdateType e)
        {
            // Without a user or settings there is nowhere to store recents, so nothing is scanned,
            // deleted or saved.
            if (currentUser.User == null || currentUser.Settings == null)
            {
                return;
            }

            if (!IO.DirectoryExists(SettingsManager.CloudLockerPath))
            {
                IO.CreateDirectory(SettingsManager.CloudLockerPath);
            }

            // The search is recursive, so nested lockers are found too. No logger is passed, so a
            // failed deletion is silently skipped and that path still gets processed.
            foreach (var lockerPath in DeleteEmptyLockers(
                         Directory.GetDirectories(SettingsManager.CloudLockerPath, "*.locker",
                             SearchOption.AllDirectories), null))
            {
                try
                {
                    // Paths are compared case-insensitively against existing recents, and any
                    // match is left untouched.
                    if (currentUser.Settings.Recents.Any(r => r.Path.EqualsIgnoringCase(lockerPath)))
                    {
                        continue;
                    }

                    // A missing encrypted folder or an unreadable config throws, and the empty
                    // catch below skips only that locker.
                    var locker = new LockerContainer(lockerPath);
                    var config = GetConfigFromLockerPath(locker, configurationStorage);
                    var recent = GetRecentFromConfig(locker, config, currentUser);

                    DisposeHelper.DetachEvents(recent);
                    recent.SyncStatus = LockerStatusEnum.OpenedCloudSynced;
                    recent.StatusChanged += StatusChanged;
                    recent.SyncProgressChanged += SyncProgressChanged;

                    // Adding silently and saving once after the loop writes every new recent in a
                    // single save.
                    currentUser.Settings.AddToRecents(recent, replaceIfFound: true, silent: true);
                }
                catch (Exception)
                {
                }
            }

            currentUser.Settings.UpdateRecents(withSave: true);
        }

        private static Recent GetRecentFromConfig(LockerContainer locker, Config config, CurrentUser currentUser)
        {
            // The second GUID is empty and the timestamp is the current UTC time. The rest comes
            // from the locker config and the current user.
            return new Recent(config.GUID, Guid.Empty, locker.Path, DateTime.UtcNow, string.Empty, currentUser.User.Id,
                config.ConfigVersion, currentUser.User.CloudUri);
        }

        private static Config GetConfigFromLockerPath(LockerContainer locker,
            ILocalConfigurationStorage configurationStorage)
        {
            if (!IO.DirectoryExists(locker.EncryptedPath))
            {
                throw new Exception("Directory 'encrypted' not found.");
            }

            var result = configurationStorage.Read(locker.EncryptedPath);

            if (!result.Success)
            {
                throw new Exception("Cannot read locker config");
            }

            return result.Value;
        }

        /// <summary>
        /// A failure to detach is ignored so that every recent in the list is still wired to the
        /// static events.
        /// </summary>
        public static void UpdateRecentsEvents(List<Recent> recents)
        {
            foreach (var recent in recents)
            {
                try
                {
                    DisposeHelper.DetachEvents(recent);
                }
                catch
                {
                    // ignored
                }

                SetRecentEvents(recent);
            }
        }

        public static void SetRecentEvents(Recent recent)
        {
            recent.StatusChanged += StatusChanged;
            recent.SyncProgressChanged += SyncProgressChanged;
        }

        /// <summary>
        /// Returns true only when the directory exists, is empty and was deleted. For a cloud path
        /// its parent directory is deleted instead. A missing path throws inside the try, is logged
        /// if a logger is given, and returns false.
        /// </summary>
        public static bool DeleteEmptyLocker(string path, IMelranexLogger logger)
        {
            try
            {
                if (Directory.EnumerateFileSystemEntries(path).Any() == false)
                {
                    IO.DeleteDirectory(PathHelper.IsCloudPath(path) ? IO.GetParent(path) : path);
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger?.Error("Failed to delete empty locker", ex, Logging.Enums.MelranexLoggerScope.General);
            }

            return false;
        }

        /// <summary>
        /// Keeps input order. For example, ["a.locker" empty, "b.locker" holding files] returns
        /// ["b.locker"].
        /// </summary>
        private static IList<string> DeleteEmptyLockers(string[] paths, IMelranexLogger logger)
        {
            var remainingLockers = new List<string>();

            foreach (var lockerpath in paths)
            {
                if (!DeleteEmptyLocker(lockerpath, logger))
                {
                    remainingLockers.Add(lockerpath);
                }
            }

            return remainingLockers;
        }
    }
}
