using System.Linq;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Data;
using EvriLix.Data.Lockers;
using EvriLix.SystemBase;

namespace EvriLix.Core.Extensions
{
    /// <summary>
    /// The names and paths of a locker, read from its folder path as <c>Recent</c> reads its own.
    /// </summary>
    public static class LockerExtensions
    {
        public static bool IsCloudLocker(this Locker locker) => locker.Type == LockerType.Cloud;

        /// <summary>
        /// The analytics tracker that 016's wrappers route a locker's events to.
        /// </summary>
        public static AnalyticsCategory GetAnalyticsCategory(this Locker locker) => locker.IsCloudLocker() ? AnalyticsCategory.Cloud : AnalyticsCategory.Local;

        /// <summary>
        /// Lockers of crypto version 3 and later have the newest container.
        /// </summary>
        public static bool HasNewestContainerVersion(this Locker locker) => locker.CloudCryptoVersion > 2;

        /// <summary>
        /// The folder name: C:\Lockers\Alpha.locker gives Alpha.locker.
        /// </summary>
        public static string ContainerName(this Locker locker) => locker.Path.Split('\\').Last();

        public static string ContainerNameUnextended(this Locker locker) => LockerContainerPath.Unextended(locker.ContainerName());

        /// <summary>
        /// The name that the user gave, or the folder name while none is pending, without the extension.
        /// </summary>
        public static string NameUnextended(this Locker locker) =>
            LockerContainerPath.Unextended(string.IsNullOrWhiteSpace(locker.NewName) ? locker.ContainerName() : locker.NewName);

        public static string EncryptedPath(this Locker locker) => IO.PathCombine(locker.Path, "encrypted");

        /// <summary>
        /// The name that the side bar sorts its lockers by: the one it shows.
        /// </summary>
        public static string SortName(this Locker locker) => locker.NameUnextended();
    }
}
