using System;

namespace EvriLix.Shared.Data;

/// <summary>
/// A cloud-synced item's FileIdentity reference. Both fields are inherently
/// required, so this is a constructor-bound record rather than an init-only one.
///
/// Equality compares JournalId and Sequence by value.
/// </summary>
public sealed record NodeReference(Guid JournalId, long Sequence)
{
    /// <summary>
    /// Hand-written equality over both fields; GetHashCode below must combine exactly the same
    /// fields or hashed collections misbehave.
    /// </summary>
    public bool Equals(NodeReference other)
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

    /// <summary>
    /// Refers to the item itself, while FromMountedRoot refers to its mounted root; these differ
    /// only when the identity lies under one.
    /// </summary>
    public static NodeReference From(FileIdentityV4 identity)
    {
        return new NodeReference(identity.JournalId, identity.Sequence);
    }

    public static NodeReference FromMountedRoot(FileIdentityV4 identity)
    {
        return new NodeReference(identity.MountedRootJournalId, identity.MountedRootSequence);
    }
}
