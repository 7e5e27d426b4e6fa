/*
 * Holds the per-item facts a sync decision works from: tracking state, local and remote change
 * kinds, flags, collision info and optional resolved paths. Callers build it with an object
 * initializer that must set every required member, and the private copy constructor backs `with`
 * expressions, so a variant can change one field and keep the rest.
 */
using System.Diagnostics.CodeAnalysis;

using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine.Core.Decision;

internal sealed record DerivedState
{
    public required TrackingState TrackingState { get; init; }

    public required LocalChangeType LocalChangeType { get; init; }

    public required RemoteChangeType RemoteChangeType { get; init; }

    public required bool FileIdMismatch { get; init; }

    public required bool IsMarkedFileAlive { get; init; }

    public required bool IsExcluded { get; init; }

    public required bool IsReadOnly { get; init; }

    public required CollisionInfo Collision { get; init; }

    public required bool IsReplacementFile { get; init; }

    public required bool HasSameNameSibling { get; init; }

    public string ResolvedParentPath { get; init; }

    public string ResolvedRemotePath { get; init; }

    /// <summary>
    /// Declaring the copy constructor removes the implicit parameterless one, so this constructor
    /// restores it and object initializers keep working.
    /// </summary>
    public DerivedState()
    {
    }

    /// <summary>
    /// SetsRequiredMembers lets `with` clones skip re-setting the required members, since all of
    /// them are copied here.
    /// </summary>
    [SetsRequiredMembers]
    private DerivedState(DerivedState original)
    {
        TrackingState = original.TrackingState;
        LocalChangeType = original.LocalChangeType;
        RemoteChangeType = original.RemoteChangeType;
        FileIdMismatch = original.FileIdMismatch;
        IsMarkedFileAlive = original.IsMarkedFileAlive;
        IsExcluded = original.IsExcluded;
        IsReadOnly = original.IsReadOnly;
        Collision = original.Collision;
        IsReplacementFile = original.IsReplacementFile;
        HasSameNameSibling = original.HasSameNameSibling;
        ResolvedParentPath = original.ResolvedParentPath;
        ResolvedRemotePath = original.ResolvedRemotePath;
    }
}

internal enum TrackingState
{
    Tracked = 0,
    Untracked = 1,
}
