using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Settings;
using EvriLix.Data.Defaults;
using EvriLix.Data.Lockers;
using EvriLix.SystemBase;
using System;

namespace EvriLix.Core.Extensions
{
    public static partial class PathExtensions
    {
        /// <summary>
        /// Prefix test on the cloud root plus userId, ignoring case; every other path counts as
        /// Local in GetLockerType.
        /// </summary>
        public static bool IsCloudLockerPath(this string path, int userId)
        {
            return path.StartsWith(IO.PathCombine(PathConstants.DefaultCloudLockerPath, userId.ToString()),
                StringComparison.InvariantCultureIgnoreCase);
        }

        public static LockerType GetLockerType(this string path, int userId)
        {
            return IsCloudLockerPath(path, userId) ? LockerType.Cloud : LockerType.Local;
        }

        /// <summary>
        /// The analytics tracker of a locker that does not exist yet (016's LockerEventsWrapper): a path under the
        /// signed-in user's cloud locker folder is a cloud locker, any other a local one (as AnalyticsManager decides).
        /// </summary>
        public static AnalyticsCategory GetAnalyticsCategory(this string lockerPath)
        {
            var cloudLockerPath = SettingsManager.CloudLockerPath;

            return !string.IsNullOrEmpty(cloudLockerPath) && lockerPath.StartsWith(cloudLockerPath, StringComparison.InvariantCultureIgnoreCase)
                ? AnalyticsCategory.Cloud
                : AnalyticsCategory.Local;
        }
    }
}
