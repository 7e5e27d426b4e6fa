#nullable enable
using System;

namespace EvriLix.Shared.Data;

/// <summary>
/// A cloud-synced item's destination: the journal and parent it goes to, and its name.
/// When the identity lies under a mounted root, both journal and parent are that mounted root.
/// </summary>
public record NodeDestination
{
    public required Guid JournalId { get; init; }

    public required string Name { get; init; }

    public required Guid ParentId { get; init; }

    /// <summary>
    /// A zero MountedRootJournalId means no mounted root, so the identity's own journal and node
    /// are used; otherwise both fields take the mounted root id.
    /// </summary>
    public static NodeDestination From(FileIdentityV4 identity, string name) =>
        new NodeDestination
        {
            JournalId = identity.MountedRootJournalId != Guid.Empty ? identity.MountedRootJournalId : identity.JournalId,
            ParentId = identity.MountedRootJournalId != Guid.Empty ? identity.MountedRootJournalId : identity.NodeId,
            Name = name,
        };
}
