using System.Collections.Concurrent;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.SyncEngine.Core.Operations;

namespace EvriLix.SyncEngine.Core.Decision;

/// <summary>
/// Collision at a directory's intended destination: the occupying node and
/// whether the marked file is missing.
/// </summary>
internal sealed record DestinationCollisionInfo
{
    /// <summary>
    /// The node already occupying the destination.
    /// </summary>
    public required Node Node { get; init; }
    /// <summary>
    /// True when the marked file is no longer present locally.
    /// </summary>
    public required bool MarkedFileMissing { get; init; }
}

/// <summary>
/// The local file occupying a cloud placeholder's intended path, probed for
/// identity, type, content and self-match.
/// </summary>
internal sealed record CollisionInfo
{
    public required FileId ColliderFileId { get; init; }
    public required bool ColliderIsPlaceholder { get; init; }
    public required bool ColliderIdentityAlive { get; init; }
    public required bool ColliderSameType { get; init; }
    /// <summary>
    /// Null when content was not probed; otherwise hashes are computed lazily per type.
    /// </summary>
    public HashProbe? ColliderContentHash { get; init; }
    /// <summary>
    /// True when the collider turns out to be this same placeholder rather than a foreign file.
    /// </summary>
    public bool IsSelfMatch { get; init; }
}

/// <summary>
/// Lazy, memoized content-hash resolver, one result per hash type.
/// </summary>
internal sealed class HashProbe
{
    private readonly Func<HashType, ContentHash?> _compute;
    private readonly ConcurrentDictionary<HashType, ContentHash?> _cache = new();

    public HashProbe(Func<HashType, ContentHash?> compute) => _compute = compute;

    /// <summary>
    /// GetOrAdd may call the compute function more than once under contention, but only one result
    /// per hash type is kept and returned.
    /// </summary>
    public ContentHash? Get(HashType type) => _cache.GetOrAdd(type, _compute);
}
