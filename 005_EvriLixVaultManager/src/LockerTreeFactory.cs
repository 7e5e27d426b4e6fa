using System;
using EvriLix.VaultManager.Models.Values;

namespace EvriLix.VaultManager;

/// <summary>
/// The file tree that a new locker starts with: no files, no icons, at the first tree version.
/// </summary>
internal static class LockerTreeFactory
{
    private const string INITIAL_TREE_VERSION = "1";

    public static DecryptedLockerFileTree GetDefault(Guid lockerId)
    {
        return new DecryptedLockerFileTree
        {
            Tree = Array.Empty<DecryptedLockerFile>(),
            Icons = null,
            Version = INITIAL_TREE_VERSION,
        };
    }
}
