/*
 * Carries the remote side of a sync decision: the current and marked nodes, their parents,
 * ancestors and permissions. Content hashes come through delegates, so a hash is produced only
 * when a caller invokes the provider. The private copy constructor backs `with` expressions and
 * copies the delegates and the ancestor array by reference, so clones share them.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.SyncEngine.Core.Decision;

internal sealed record RemoteState
{
    public required Node CurrentNode { get; init; }

    public required Node MarkedNode { get; init; }

    public Func<ContentHash> ContentHashProvider { get; init; }

    public Func<ContentHash> MarkedContentHashProvider { get; init; }

    public required Node ParentNode { get; init; }

    public required Node MarkedParentNode { get; init; }

    public Node[] Ancestors { get; init; }

    public required Permissions Permissions { get; init; }

    public RemoteState()
    {
    }

    [SetsRequiredMembers]
    private RemoteState(RemoteState original)
    {
        CurrentNode = original.CurrentNode;
        MarkedNode = original.MarkedNode;

        ContentHashProvider = original.ContentHashProvider;
        MarkedContentHashProvider = original.MarkedContentHashProvider;

        ParentNode = original.ParentNode;
        MarkedParentNode = original.MarkedParentNode;

        Ancestors = original.Ancestors;

        Permissions = original.Permissions;
    }
}
