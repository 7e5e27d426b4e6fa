namespace EvriLix.Shared.Contracts;

/// <summary>
/// The observational FileId knowledge cache. A coherent, atomically-swapped snapshot
/// optimizing the escape-first thin-skeleton decision without ever becoming durable
/// control truth or a new authorization authority. The cache's negative is Unknown,
/// never <c>No</c>.
/// </summary>
public interface IFileIdCache
{
    /// <summary>
    /// The latest published generation. Initially not built, and reasons during the
    /// fail-open window must never read an unbuilt generation as authoritative.
    /// </summary>
    FileIdCacheView Current { get; }

    /// <summary>
    /// Full walk of the durable model tree, iterative with an explicit stack and per-walk
    /// node/depth budget. Swaps on success and stamps the consumed journal baseline; on
    /// failure collapses the cache to Empty-Degraded and records the gap.
    /// </summary>
    void Build();

    /// <summary>
    /// Delta-apply new journal changes in bounded batches (reusing the mapper's durable
    /// parent-change buffering). Unbuilt → build. Stale → full build; the mapper initiates the
    /// journal recreate and the startup reconcile forces the build.
    /// </summary>
    void Refresh();

    /// <summary>
    /// Deterministic catch-up: walk any dirty pending subtrees and fold their structure into the
    /// current published generation while the owner is idle or Degraded. It does not alter
    /// baselines, tombstones, or gap state. Triggers: first idle after an incomplete snapshot,
    /// before starting additional capped dehydrates, after creating a marker-tracked parent, and
    /// when an off-thread fallback queue is empty.
    /// </summary>
    void ExpandPendingSubtrees();
}
