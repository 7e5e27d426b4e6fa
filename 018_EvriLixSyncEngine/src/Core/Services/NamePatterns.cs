/*
 * Treats names beginning with a dot or tilde, or ending in .tmp in any letter case, as excluded.
 */
namespace EvriLix.SyncEngine.Core.Services;

internal static class NamePatterns
{
    internal static bool IsExcludedName(string name) =>
        name.StartsWith('.') ||
        name.StartsWith('~') ||
        name.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase);
}
