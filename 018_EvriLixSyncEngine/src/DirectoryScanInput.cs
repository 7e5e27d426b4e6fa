/*
 * Carries the directory node to scan; ToString returns its name.
 */
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

internal record DirectoryScanInput : LocalOperationInput
{
    public required Node DirectoryNode;

    public override string ToString() => DirectoryNode.Name;
}
