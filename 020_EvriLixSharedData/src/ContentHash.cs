/*
 * Holds a hash together with its hash type and compares by content rather than by array reference.
 * Equal types plus equal bytes give equal records and equal hash codes.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

public sealed record ContentHash
{
    public required HashType HashType { get; init; }

    public required byte[] Value { get; init; }

    public bool Equals(ContentHash? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return HashType == other.HashType && Value.SequenceEqual(other.Value);
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        var hashValue = new HashCode();

        foreach (var value in Value)
        {
            hashValue.Add(value);
        }

        // Every byte is folded in, so the cost grows with the hash length.
        return HashCode.Combine((int)HashType, hashValue.ToHashCode());
    }
}
