/*
 * Pairs a hash algorithm type with the raw hash bytes, and gives the record equality based on the
 * byte contents instead of the array reference. Equals and GetHashCode both read every byte, so
 * two separately built hashes with the same type and bytes match, for example as dictionary keys.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Models.V4;

public sealed record ContentHash
{
    /// <summary>
    /// Copy constructor used by with-expressions; the copy shares the same byte array, so writing
    /// into Value through either one changes both.
    /// </summary>
    [SetsRequiredMembers]
    private ContentHash(ContentHash original)
    {
        HashType = original.HashType;
        Value = original.Value;
    }

    public ContentHash() { }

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

        // The same bytes under a different HashType still count as unequal.
        return HashType == other.HashType && Value.AsSpan().SequenceEqual(other.Value);
    }

    public override int GetHashCode()
    {
        var hash = new HashCode();

        // Hashing every byte keeps GetHashCode in line with the content-based Equals, and the cost
        // grows with the hash length.
        foreach (byte b in Value)
        {
            hash.Add(b);
        }

        return HashCode.Combine((int)HashType, hash.ToHashCode());
    }
}
