/*
 * Describes where a node should be placed, as a journal id, a parent id and a name, built from a
 * file identity.
 */
using EvriLix.Shared.Data.Models.CloudFilter;

namespace EvriLix.Shared.Data.Models.V4;

public record NodeDestination
{
    public required Guid JournalId { get; init; }
    public required string Name { get; init; }
    public required Guid ParentId { get; init; }

    public static NodeDestination From(FileIdentityV4 identity, string name)
    {
        // If the identity has a non-empty mounted root journal id, that id is used as both journal
        // and parent. Otherwise the identity's own journal id and node id are used.
        return new NodeDestination
        {
            JournalId = identity.MountedRootJournalId != Guid.Empty
                ? identity.MountedRootJournalId
                : identity.JournalId,
            ParentId = identity.MountedRootJournalId != Guid.Empty
                ? identity.MountedRootJournalId
                : identity.NodeId,
            Name = name
        };
    }
}
