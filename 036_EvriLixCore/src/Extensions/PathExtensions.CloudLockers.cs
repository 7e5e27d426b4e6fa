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
    }
}
