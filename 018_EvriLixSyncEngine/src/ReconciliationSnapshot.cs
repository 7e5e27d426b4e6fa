using System.Security.AccessControl;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

/// <summary>
/// Bundle of the raw evidence that drives one reconciliation step.
/// Self-contained: <see cref="ItemReconciler.Decide"/> consults only this snapshot (plus its
/// <see cref="ReconcilerPrecomputed"/> bag and the step-static inputs), no live wrapper reads.
/// Built by Collector, passed by reference, immutable.
/// <para>
/// Description convention: wrappers are described at the level sync identity treats as
/// content identity, not by raw adapter provenance. A cloud-placeholder callback read that
/// surfaces 0x000001E7 (the cloud "file is being synced" code, mapped to <c>Modified</c> in
/// CfRead) is a modified local file even though the reader call itself succeeded with that
/// exception. The snapshot field is named <c>Local</c>, not <c>LocalCloudRead</c>; if a
/// real untrusted-callback-state field is needed later, add it as a separate field.
/// </para>
/// </summary>
internal sealed record ReconciliationSnapshot
{
    /// <summary>
    /// Local description at the level sync treats as content identity. Callback
    /// <c>Modified</c> reads (cloud-placeholder mid-sync marker) land here as <c>IsModified</c>.
    /// </summary>
    public required LocalFile Local { get; init; }

    /// <summary>
    /// Remote evidence for this step; together with Local it forms the two sides every
    /// reconciliation decision compares.
    /// </summary>
    public required RemoteFacts Remote { get; init; }

    /// Access level for the affected file against its journal (which journal owns the
    /// affected path: the main root journal for non-shares, a shared-root journal for shares).
    /// Null when no constraint applies (e.g. WM_DELETE on a locked file).
    public required JournalAccess? Access { get; init; }

    /// <summary>
    /// Raw remote-change classification on entry, kept unchanged for callers that inspect
    /// <see cref="ReconciliationStepRecord.RemoteChangeType"/> after a step completes. Does not
    /// blend visibility or capability into typing.
    /// </summary>
    public required RemoteChangeType RemoteChangeTypeRaw { get; init; }

    /// <summary>
    /// Required like the other evidence, so a snapshot cannot be built without collision facts and
    /// Decide never has to read live state for them.
    /// </summary>
    public required CollisionInfo Collision { get; init; }

    /// <summary>
    /// Transfer-time probe: a different-StatID file with a live .nlmarked was present at the remote path.
    /// Gates the last-resort rename in the fallback branch (cheap label check avoided on every Make* step).
    /// </summary>
    public required System.Lazy<bool> HasDifferentLiveMarkedFile { get; init; }

    /// <summary>
    /// Cloud-aware target-existence probe. The local
    /// destination at <see cref="ResolvedRemotePath"/> may not be visible to a plain <see cref="File"/>/
    /// <see cref="Directory"/> existence read (NotInSync hydration placeholder where the destination
    /// is queued to receive, but bytes have not landed yet). The lazy is shared across plans and is
    /// only realized when an affected Download/Directory plan needs it.
    /// </summary>
    public required System.Lazy<Task<DestinationCollisionInfo>> DestinationCollision { get; init; }

    /// <summary>
    /// Resolved remote path (兄弟 of <see cref="Remote"/>):
    /// the remote-entity item <c>(StatID, Path)</c> the journal just confirmed for this step.
    /// For rename and move families it is the destination path (what the remote ends up at);
    /// for non-rename families it equals the remote path. Null when remote entity items is empty
    /// or no confirmation was applied for this step.
    /// </summary>
    public required LocalPath? ResolvedRemotePath { get; init; }

    /// <summary>
    /// Drives the journal-rename path. <c>null</c> in tests and pre-collection probing.
    /// Policy step receives the actual item via DI so it can call
    /// <c>ConfirmRemotePathIfChanged</c> with the right <c>(StatID, Path)</c> instead of re-deriving
    /// <c>newRemotePath</c> from a single <c>RemoteLive.Path</c> (which was OneOf-only and could not
    /// distinguish source from destination).
    /// </summary>
    public JournalChange? Trigger { get; init; }

    /// <summary>True when the affected path is in a folder cleared by <c>SyncRootFolderRegistry</c> (selected in <c>SyncFolderSelectorDialog</c>).</summary>
    public required bool IsInSyncRoot { get; init; }

    /// <summary>
    /// True when the affected path is inside a shared-root's remote subtree. Used by Make* policies
    /// to split lightweight-link vs stream-backed seeding semantics.
    /// </summary>
    public required bool IsInSharedRootJournal { get; init; }

    /// <summary>
    /// Journal id (root StatID) of the owning shared-root, populated at collection time when
    /// <see cref="IsInSharedRootJournal"/> is true (INVARIANT-S,
    /// <c>Documentation/Refactoring/SHARED-FOLDERS-CLEAN-ROOT.md</c>). Resolves target journal metadata.
    /// </summary>
    public required Guid? SharedRootJournalIdHint { get; init; }

    /// <summary>
    /// Role of this snapshot's local file as the root of its sync scope. NotRoot for all
    /// ordinary snapshots (non-root files and directories). LockerRoot when Local is the
    /// locker root directory itself; SharedRootEmptyContent when Local is a shared-root path;
    /// Other when Local is a root outside both owned scopes.
    /// </summary>
    public required RootNodeRole RootNodeRole { get; init; }

    /// <summary>
    /// Whether the Group B outbound gate should be enabled for this snapshot. True only when
    /// the item is inbound shared content below a shared-root remote path, evidence indicates
    /// a deliberate viewer modification, and any direct-mutation or live CloudFiles path has
    /// not already handled it.
    /// </summary>
    public required bool ViewerContentDiverged { get; init; }

    /// <summary>
    /// Lazy denied rights for the local file if it is inside a shared-root that currently has
    /// live denied-rights (<see cref="LocalFile.HasDeniedRightsCached"/>). Resolved once per
    /// snapshot; used only by the Group B outbound gate classifier.
    /// </summary>
    public required System.Lazy<FileSystemRights?> CurrentDeniedRights { get; init; }
}
