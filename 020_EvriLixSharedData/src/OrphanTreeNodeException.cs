/*
 * Exception whose message names the orphan node ID, its path string and its locker ID.
 */
using System;

namespace EvriLix.Shared.Data;

public class OrphanTreeNodeException : Exception
{
    public OrphanTreeNodeException(Guid lockerId, Guid nodeId, string obfuscatedPath)
        : base($"Orphan node found `{nodeId}` `{obfuscatedPath}` for locker `{lockerId}`")
    {
    }
}
