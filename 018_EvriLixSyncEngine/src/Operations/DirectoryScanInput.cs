/*
 * Input record for a local directory scan, holding the directory node to scan.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.SyncEngine.Core.Operations;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.SyncEngine.Operations;

internal record DirectoryScanInput : LocalOperationInput
{
    public required Node DirectoryNode;

    /// <summary>
    /// Shows the operation by the node's name.
    /// </summary>
    public override string ToString() => DirectoryNode.Name;
}
