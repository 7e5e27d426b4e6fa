/*
 * Identifies a node by a journal id and a sequence number, with equality and hashing on both
 * values. Factories read either the identity's own pair or its mounted-root pair.
 */
using EvriLix.Shared.Data.Models.CloudFilter;

namespace EvriLix.Shared.Data.Models.V4;

public sealed record NodeReference(Guid JournalId, long Sequence)
{
    public bool Equals(NodeReference? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return JournalId.Equals(other.JournalId) && Sequence == other.Sequence;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(JournalId, Sequence);
    }

    public static NodeReference From(FileIdentityV4 identity)
    {
        return new(identity.JournalId, identity.Sequence);
    }

    public static NodeReference FromMountedRoot(FileIdentityV4 identity)
    {
        // Copies the mounted-root pair as it is, with no Guid.Empty check like the one in
        // NodeDestination.From.
        return new(identity.MountedRootJournalId, identity.MountedRootSequence);
    }
}
