using System.Security.Cryptography;
using EvriLix.Shared.Data;
using Sodium;

namespace EvriLix.Encryption;

/// <summary>
/// Hashes file content in pieces with the algorithm that a node's content hash names: SHA-1 or BLAKE2b-256.
/// </summary>
public sealed class ContentHasher : IDisposable
{
    private const int Blake2b256Length = 32;

    private readonly IncrementalHash? _incremental;
    private readonly HashAlgorithm? _algorithm;

    private ContentHasher(IncrementalHash? incremental, HashAlgorithm? algorithm)
    {
        _incremental = incremental;
        _algorithm = algorithm;
    }

    public static ContentHasher Create(HashType hashType) => hashType switch
    {
        HashType.Sha1 => new ContentHasher(IncrementalHash.CreateHash(HashAlgorithmName.SHA1), null),
        HashType.Blake2b256 => new ContentHasher(null, new GenericHash.GenericHashAlgorithm((byte[])null, Blake2b256Length)),
        _ => throw new ArgumentOutOfRangeException(nameof(hashType), hashType, "Unknown hash type.")
    };

    public void AppendData(byte[] data, int offset, int count)
    {
        if (_incremental is not null)
        {
            _incremental.AppendData(data, offset, count);
        }
        else
        {
            _algorithm!.TransformBlock(data, offset, count, null, 0);
        }
    }

    /// <summary>The hash of all that was appended; the hasher then starts afresh.</summary>
    public byte[] GetHashAndReset()
    {
        if (_incremental is not null)
        {
            return _incremental.GetHashAndReset();
        }

        _algorithm!.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
        var hash = _algorithm.Hash!;
        _algorithm.Initialize();
        return hash;
    }

    public void Dispose()
    {
        _incremental?.Dispose();
        _algorithm?.Dispose();
    }
}
