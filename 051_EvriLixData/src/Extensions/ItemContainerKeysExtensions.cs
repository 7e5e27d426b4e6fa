/*
 * Classifies container keys as belonging to a cloud locker or not.
 */
using EvriLix.Data.Config;

namespace EvriLix.Data.Extensions
{
    public static class ItemContainerKeysExtensions
    {
        public static bool IsCloudLocker(this ItemContainerKeys itemContainerKeys)
        {
            // Both LockerName and ShardUrl must be non-empty; if either is null or empty the
            // result is false. A null receiver throws.
            return !string.IsNullOrEmpty(itemContainerKeys.LockerName) && !string.IsNullOrEmpty(itemContainerKeys.ShardUrl);
        }
    }
}
