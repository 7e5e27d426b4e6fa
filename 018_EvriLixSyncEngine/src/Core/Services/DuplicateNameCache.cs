using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

using System.Collections.Concurrent;

using Microsoft.Extensions.Logging;

namespace EvriLix.SyncEngine.Core.Services;

/// <summary>
/// <para>
/// <see cref="DuplicateNameCache"/> is the per-engine-instance record of
/// sibling nodes that currently share a name.
/// </para>
/// <para>
/// <b>Cache key.</b> The key is the pair
/// <c>(parentJournalId, parentNodeId)</c>. Names are compared with
/// <see cref="StringComparer.OrdinalIgnoreCase"/>.
/// </para>
/// <para>
/// <b>Lookup.</b> Per-name lookup is a two-level
/// <see cref="ConcurrentDictionary{TKey,TValue}"/> hash lookup: first by
/// parent, then by name.
/// </para>
/// <para>
/// <b>No persistent state.</b> The cache is filled by
/// <see cref="RecordSiblings"/> and cleared by
/// <see cref="InvalidateParent"/> / <see cref="InvalidateJournal"/>.
/// </para>
/// </summary>
internal sealed class DuplicateNameCache : IDuplicateNameCache
{
    public DuplicateNameCache(ILogger<DuplicateNameCache> logger)
    {
        _logger = logger;

    }

    /// <inheritdoc />
    public void RecordSiblings(
        Guid parentJournalId,
        Guid parentNodeId,
        IReadOnlyList<Node> siblings)
    {
        // Group BY case-insensitive name, keep only entries with >
        // 1 sibling sharing the name OR the specific sibling being a
        // mounted folder.
        // Empty-set is not cached: callers treat "no entry" as
        // "empty sibling set" which is the correct fast path.
        var entries = new Dictionary<string, List<Node>>(StringComparer.OrdinalIgnoreCase);
        // Grouping uses the same OrdinalIgnoreCase comparer as the inner dictionaries, so "Report"
        // and "report" land in one entry and a lookup by either spelling finds it.
        foreach (var group in siblings.GroupBy(n => n.Name, StringComparer.OrdinalIgnoreCase))
        {
            var list = group.ToList();
            // A single-member group is kept only when it has a MountedRoot; every other lone name
            // is dropped, so a name with no entry can still exist under the parent.
            if (list.Count > 1)
            {
                entries[group.Key] = list;
            }
            else if (list[0].MountedRoot is not null)
            {
                entries[group.Key] = list;
            }
        }

        var key = new ParentKey(parentJournalId, parentNodeId);
        // Recording an empty result removes any earlier entry for this parent instead of leaving
        // stale duplicates behind.
        if (entries.Count == 0)
        {
            _byParent.TryRemove(key, out _);
            return;
        }

        // The whole inner dictionary is built before it is published, so a concurrent reader sees
        // either the old set or the new one, never a half-filled one.
        var named = new ConcurrentDictionary<string, Node[]>(StringComparer.OrdinalIgnoreCase);
        foreach (var (name, list) in entries)
        {
            named[name] = list.ToArray();
        }

        // This replaces the parent's previous entry wholesale; names that no longer collide
        // disappear rather than being merged.
        _byParent[key] = named;
        _logger.LogDebug(
            "DuplicateNameCache: recorded {EntryCount} entries under parent ({Journal}, {Node})",
            entries.Count,
            parentJournalId,
            parentNodeId);
    }

    /// <inheritdoc />
    public Node[]? TryGetDuplicates(Guid parentJournalId, Guid parentNodeId, string name)
    {
        var key = new ParentKey(parentJournalId, parentNodeId);
        if (!_byParent.TryGetValue(key, out var named))
        {
            return null;
        }

        // Returns the cached array itself, so callers share it with other readers.
        return named.TryGetValue(name, out var nodes) ? nodes : null;
    }

    /// <inheritdoc />
    public bool HasSameNameSibling(Guid parentJournalId, Guid parentNodeId, Guid selfNodeId, string name)
    {
        var nodes = TryGetDuplicates(parentJournalId, parentNodeId, name);
        // Excludes the caller's own node, so a cached lone mounted folder never reports itself as
        // a same-name sibling.
        return nodes is not null && nodes.Any(n => n.NodeId != selfNodeId);
    }

    /// <inheritdoc />
    public void InvalidateParent(Guid parentJournalId, Guid parentNodeId)
    {
        var key = new ParentKey(parentJournalId, parentNodeId);
        _byParent.TryRemove(key, out _);
    }

    /// <inheritdoc />
    public void InvalidateJournal(Guid journalId)
    {
        // Snapshot keys to avoid modifying the dictionary while iterating.
        var toRemove = _byParent.Keys.Where(k => k.JournalId == journalId).ToArray();
        // Removing a key that a concurrent call already removed is a no-op, so overlapping
        // invalidations are harmless.
        foreach (var key in toRemove)
        {
            _byParent.TryRemove(key, out _);
        }
    }

    // --- internals ---------------------------------------------------

    private readonly ILogger<DuplicateNameCache> _logger;

    /// <summary>
    /// Cache key: the parent's journal id and node id.
    /// </summary>
    private readonly record struct ParentKey(Guid JournalId, Guid NodeId);

    /// <summary>
    /// Per-parent sibling index. The outer dictionary is keyed by
    /// <see cref="ParentKey"/>; the inner <c>ConcurrentDictionary&lt;string, Node[]&gt;</c>
    /// is keyed by name. Two-level shape so per-name lookup is O(1).
    /// </summary>
    private readonly ConcurrentDictionary<ParentKey, ConcurrentDictionary<string, Node[]>> _byParent = new();
}
