using System.Collections.Concurrent;
using EvriLix.Shared.Data;
namespace EvriLix.SyncEngine;

/// <summary>
/// Source of the hashes one file exposes. Each value is computed by the
/// supplied delegate on first request and memoized.
/// </summary>
internal sealed class HashProbe(Func<HashType, ContentHash> compute)
{

    /// <summary>
    /// Concurrent callers may each run the delegate for the same hash type; only the first stored
    /// result is kept and returned to all.
    /// </summary>
    private readonly ConcurrentDictionary<HashType, ContentHash> _cache = new();
    private readonly Func<HashType, ContentHash> _compute = compute;

    /// <summary>
    /// The hash of the requested type, computed on first request and memoized.
    /// </summary>
    public ContentHash Get(HashType type) => _cache.GetOrAdd(type, _compute);
}
