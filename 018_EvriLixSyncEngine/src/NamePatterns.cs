/*
 * Flags names starting with '.' or '~', or ending with .tmp in any letter case.
 */
namespace EvriLix.SyncEngine;

internal static class NamePatterns
{
    internal static bool IsExcludedName(string name) =>
        name.StartsWith('.') || name.StartsWith('~') || name.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase);
}
