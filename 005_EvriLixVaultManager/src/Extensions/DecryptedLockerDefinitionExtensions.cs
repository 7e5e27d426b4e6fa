/*
 * A locker definition counts as a cloud locker only when both its shard URL and its locker name
 * are non-empty.
 */
using EvriLix.VaultManager.Models.Values;

namespace EvriLix.VaultManager.Extensions;

internal static class DecryptedLockerDefinitionExtensions
{
    internal static bool IsCloudLocker(this DecryptedLockerDefinition definition)
    {
        return !string.IsNullOrEmpty(definition.ShardUrl) && !string.IsNullOrEmpty(definition.LockerName);
    }
}
