using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.SyncEngine.Core.Decision;

/// <summary>
/// Base type for the engine's dispatched node operations:
/// <list type="bullet">
/// <item><description><see cref="DispatchAddNode"/> — add a new node</description></item>
/// <item><description><see cref="DispatchUpdateNode"/> — update an existing node</description></item>
/// <item><description><see cref="DispatchDeleteNode"/> — delete a node</description></item>
/// </list>
/// </summary>
internal abstract record DispatchedOperation;

/// <summary>
/// INSERT a new node sighting.
/// </summary>
internal sealed record DispatchAddNode(
    FileId FileId,
    NodeDestination Destination,
    string Path,
    FileSystemEntry Entry,
    Usn Usn) : DispatchedOperation;

/// <summary>
/// UPDATE an existing sighting.
/// </summary>
internal sealed record DispatchUpdateNode(
    FileId FileId,
    Guid NodeId,
    NodeReference Reference,
    bool IsMove,
    bool IsRename,
    string Path,
    FileSystemEntry Entry,
    Usn Usn,
    NodeDestination Destination) : DispatchedOperation;

/// <summary>
/// DELETE a sighting.
/// </summary>
internal sealed record DispatchDeleteNode(
    NodeReference Reference,
    Guid NodeId,
    string Path,
    FileId? FileId = null) : DispatchedOperation;
