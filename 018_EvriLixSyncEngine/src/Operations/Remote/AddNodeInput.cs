/*
 * Input record for a local operation that adds a node from a file system entry.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.SyncEngine.Core.Operations;

namespace EvriLix.SyncEngine.Operations.Remote;

internal record AddNodeInput : LocalOperationInput
{
    public required string FullPath;
    public required FileSystemEntry FileSystemEntry;
    public required NodeDestination NodeDestination;
    public required Usn Usn;

    /// <summary>
    /// Shows the operation by its full path.
    /// </summary>
    public override string ToString() => FullPath;
}
