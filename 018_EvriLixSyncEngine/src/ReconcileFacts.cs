using System;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Threading.Tasks;
using EvriLix.Shared;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

/// <summary>
/// Observed-only inputs for cross-root reconcile decisions: facts whose
/// every marked value empty is identical to live absence. Loaded (and
/// memoised) only by rules consuming them; never snapshot
/// construction. No node-level backing exists for a marked file's
/// owning journal (post-migration: <c>MarkedFileId</c> +
/// <c>MarkedUsn</c> + <c>MarkedMountedRootJournalId</c>;
/// pre-migration: <c>MarkedJournalId</c> + <c>MarkedIsSharedOutside</c>).
/// Render the FH model.
/// </summary>
internal abstract class ReconcileFacts
{
  protected readonly ReconciliationSnapshot S;

  // -- the model. Rules discriminate once on the variant (plus the
  // occupancy axis); no flag is restated on LocalChange --
  public abstract LocalChangeType LocalChange { get; }
  public abstract ExclusionReason ExclusionReason { get; }
  public abstract LocalPath? ItemPath { get; }

  protected abstract string DescribeLocal();
  private ReconcileFacts(ReconciliationSnapshot snapshot) => S = snapshot;

  public static ReconcileFacts From(
    ReconciliationSnapshot snapshot,
    DeleteOrigin? carriedDeleteOrigin = null)
  {
    // The variant is chosen once from whether a live file exists; rules then discriminate on the
    // type rather than on flags.
    ReconcileFacts facts = snapshot.Local is { } local
      ? new ReconcileFacts.WithLocal(snapshot, local)
      : new ReconcileFacts.NoLocal(snapshot);
    // Set after construction because the private setter is only reachable here; every instance
    // gets a value, null when the caller carried none.
    facts.CarriedDeleteOrigin = carriedDeleteOrigin;
    return facts;
  }

  public DeleteOrigin? CarriedDeleteOrigin { get; private set; }

  // Unreachable ancestors fail closed: whatever the raw diff said, the
  // resolved current node is treated as Deleted-from-reachability rather
  // than as a live changed current node (which unreachable ancestors would
  // otherwise admit). Ancestor resolution is checked once, in the
  // discrimination, not per rule.
  public RemoteChangeType RemoteChange =>
    this.AncestorsUnreachable ? RemoteChangeType.Deleted : this.S.RemoteChangeTypeRaw;

  /// <summary>
  /// Hidden when ancestors are unreachable, consistent with RemoteChange reporting Deleted, so
  /// rules never see a live node under a deleted change.
  /// </summary>
  public Node? RemoteCurrentNode => this.AncestorsUnreachable ? null : this.S.Remote.CurrentNode;
  private bool AncestorsUnreachable =>
    this.S.Remote.AncestorResolution == AncestorResolution.Unreachable;
  public Node? RemoteMarkedNode => S.Remote.MarkedNode;
  public Node? RemoteParentNode => S.Remote.ParentNode;
  public Node? RemoteMarkedParentNode => S.Remote.MarkedParentNode;
  public Lazy<Task<ContentHash>> CurrentContentHash => S.Remote.CurrentContentHash;
  public Lazy<Task<ContentHash>> MarkedContentHash => S.Remote.MarkedContentHash;
  public CollisionInfo? Collision => S.Collision;
  // Probing destination occupancy for a case or sub-tree-only change would
  // cost a directory enumeration the diff never needed; like the content
  // hashes this is computed only when a rule consumes it.
  public Lazy<Task<DestinationCollisionInfo?>> DestinationCollision => S.DestinationCollision;
  public LocalPath? ResolvedRemotePath => S.ResolvedRemotePath;
  public FileId? TriggerFileId => S.Trigger?.FileId;
  public JournalAccess? Access => S.Access;

  /// <summary>
  /// Read-only when access grants only Read or the item lives in a shared root journal, even with
  /// no access record at all.
  /// </summary>
  public bool IsReadOnly => this.Access is { Permissions: Permissions.Read } || S.IsInSharedRootJournal;
  /// <summary>
  /// A null access record is not revocation; only an explicit None permission is.
  /// </summary>
  public bool PermissionsRevoked => this.Access is { Permissions: Permissions.None };
  public RootNodeRole RootNodeRole => S.RootNodeRole;
  public LocalPath? ParentPath => ItemPath?.Parent;
  public bool IsExcluded => ExclusionReason != ExclusionReason.None;

  // -- diagnostics (exported from Describe() only) --

  public string Describe() => $"{DescribeLocal()} " +
                              $"localChange=`{LocalChange}` " +
                              $"remote: " +
                              $"change=`{RemoteChange}` " +
                              $"ancestors=`{S.Remote.AncestorResolution}` " +
                              $"current={Describe(RemoteCurrentNode)} " +
                              $"marked={Describe(RemoteMarkedNode)} " +
                              $"parent={Describe(RemoteParentNode)} " +
                              $"markedParent={Describe(RemoteMarkedParentNode)} " +
                              $"access={(Access is { } a ? $"`{a.JournalId}`:`{a.Permissions}`" : "none")} " +
                              $"readOnly=`{IsReadOnly}` " +
                              $"revoked=`{PermissionsRevoked}` " +
                              $"exclusion=`{ExclusionReason}` " +
                              $"collision={DescribeCollision()} " +
                              $"resolvedRemotePath=`{ResolvedRemotePath}` " +
                              $"trigger=`{TriggerFileId}` " +
                              $"inSyncRoot=`{S.IsInSyncRoot}` " +
                              $"sharedRootJournal=`{S.IsInSharedRootJournal}` " +
                              $"rootNodeRole=`{S.RootNodeRole}` " +
                              $"sharedRootHint=`{S.SharedRootJournalIdHint}` " +
                              $"viewerDiverged=`{S.ViewerContentDiverged}`";

  /// <summary>
  /// Every probe goes through an IsValueCreated guard, so describing the facts costs no
  /// enumeration, hashing or ACL read.
  /// </summary>
  public string DescribeProbes() => $"liveMarkedFile={DescribeProbe(S.HasDifferentLiveMarkedFile)} " +
                                    $"destinationCollision={DescribeDestinationProbe(DestinationCollision)} " +
                                    $"currentHash={DescribeHashProbe(CurrentContentHash)} " +
                                    $"markedHash={DescribeHashProbe(MarkedContentHash)} " +
                                    $"deniedRights={DescribeProbe(S.CurrentDeniedRights)}";

  /// <summary>
  /// True when any rule forced a lazy probe, so diagnostics can tell probed facts from unconsumed
  /// ones without triggering them.
  /// </summary>
  public bool AnyProbeRead => S.HasDifferentLiveMarkedFile.IsValueCreated ||
                              DestinationCollision.IsValueCreated ||
                              CurrentContentHash.IsValueCreated ||
                              MarkedContentHash.IsValueCreated ||
                              S.CurrentDeniedRights.IsValueCreated;

  private string DescribeCollision() =>
    this.Collision is not { } collision
      ? "none"
      : $"{{collider=`{collision.ColliderFileId}` placeholder=`{collision.ColliderIsPlaceholder}`" +
        $" identityAlive=`{collision.ColliderIdentityAlive}` bindsNoNode=`{collision.ColliderBindsNoNode}`" +
        $" sameType=`{collision.ColliderSameType}`" +
        $" selfMatch=`{collision.IsSelfMatch}`}}";

  private static string Describe(Node? node)
  {
    if (node is null) return "none";
    return
      $"{{nodeId=`{node.NodeId}` ref=`{Describe(node.Reference)}` name=`{node.Name}` type=`{node.NodeType}`" +
      $" mountedRoot=`{(node.MountedRoot is { } mr ? Describe(mr) : null)}`" +
      $" markedFileId=`{node.LocalNodeInfo?.FileId}`}}";
  }

  private static string Describe(NodeReference reference) => $"{reference.JournalId}@{reference.Sequence}";

  private static string Describe(FileIdentityV4? identity) => identity is not { } i
    ? "none"
    : $"{{nodeId=`{i.NodeId}` ref=`{i.JournalId}@{i.Sequence}`" +
      $" mountedRoot=`{i.MountedRootJournalId}@{i.MountedRootSequence}`}}";

  /// <summary>
  /// Reading Value here only when already created keeps Describe from running a probe itself.
  /// </summary>
  private static string DescribeProbe<T>(Lazy<T> probe) => probe.IsValueCreated ? $"`{probe.Value}`" : "not-probed";

  /// <summary>
  /// The blocking task's Result is only read after UnreadableProbe confirms successful completion,
  /// so rendering never blocks or rethrows.
  /// </summary>
  private static string DescribeDestinationProbe(Lazy<Task<DestinationCollisionInfo?>> probe) =>
    UnreadableProbe(probe) is { } unreadable ? unreadable : probe.Value.Result is { } blocker
      ? $"{{blocker={Describe(blocker.Node)} markedFileMissing=`{blocker.MarkedFileMissing}`}}"
      : "free";

  private static string DescribeHashProbe(Lazy<Task<ContentHash>> probe) =>
    UnreadableProbe(probe) is { } unreadable ? unreadable : probe.Value.Result is { } hash
      ? $"`{hash.HashType}:{Convert.ToHexString(hash.Value)[..Math.Min(8, hash.Value.Length * 2)]}`"
      : "null";

  // Diagnostics must not become a second decision branch: an
  // unread probe says so, a read one renders its value or outcome.
  private static string? UnreadableProbe<T>(Lazy<Task<T>> probe) => !probe.IsValueCreated
    ? "not-probed"
    : probe.Value switch
    {
      { IsCompletedSuccessfully: true } => null,
      { IsFaulted: true } faulted => $"faulted({faulted.Exception?.InnerException?.GetType().Name})",
      var pending => pending.Status.ToString()
    };

  internal static ExclusionReason SelfExclusionReason(
    LocalFile local,
    bool isInRoot,
    RootNodeRole rootNodeRole)
  {
    // Self-exclusion only (no ancestor walk) — shared by FH and the
    // LocalDrivenReconciler's self exclusion check, which reads points
    // that can be stale.
    if (local.IsHidden) return ExclusionReason.Hidden;
    if (local.IsReparseLink) return ExclusionReason.ReparseLink;
    if (local.HasHardLinks) return ExclusionReason.HardLink;
    if (NamePatterns.IsExcludedName(local.Path.Name)) return ExclusionReason.ExcludedNamePattern;
    // The stowaway reason applies only inside the sync root; any root role other than Expected
    // there marks the file as not belonging.
    return isInRoot && rootNodeRole != RootNodeRole.Expected
      ? ExclusionReason.SyncRootStowaway
      : ExclusionReason.None;
  }

  /// <summary>
  /// The single occupancy axis. A file whose current <see cref="Node"/>
  /// is not matched to the live file is <see cref="Tracked"/> (followed by
  /// identity or by the node's V4 NodeId — applied or not yet), or has no
  /// current node at all (<see cref="Stranger"/>). Occupancy is jointly
  /// determined by (live, current node, parent node), not a direct
  /// testable property.
  /// </summary>
  internal sealed class WithLocal : ReconcileFacts
  {
    public LocalFile File { get; }

    internal WithLocal(ReconciliationSnapshot snapshot, LocalFile file)
      : base(snapshot) => File = file;

    /// <summary>
    /// Only an in-sync placeholder counts as unchanged; a full file or an out-of-sync placeholder
    /// is always reported as not in sync.
    /// </summary>
    public override LocalChangeType LocalChange =>
      File.IsPlaceholder && File.InSync ? LocalChangeType.None : LocalChangeType.NotInSync;

    public override LocalPath? ItemPath => File.Path;

    /// <summary>
    /// The live file is followed: its stored identity, or its file id
    /// matching the current node's (live-side data, not observation).
    /// </summary>
    public bool IsTracked =>
      File.Identity is not null || RemoteCurrentNode?.LocalNodeInfo?.FileId == File.FileId;

    /// <summary>
    /// The marked viewer's bytes differ from the owner's test-known
    /// content.
    /// </summary>
    public bool ViewerContentDiverged => S.ViewerContentDiverged;

    /// <summary>
    /// Target local access for the file's live bytes.
    /// </summary>
    public LocalAccess WantedLocalAccess =>
      this.IsTracked && this.Access is { Permissions: Permissions.Read }
        ? LocalAccess.Locked
        : LocalAccess.Open;

    /// <summary>
    /// Rights denied for everyone on this file's own bytes
    /// (<c>NULL</c> DACL behaves as empty). Storing the value beside the
    /// observed DACL means a shared subtree is chmod'ed once, not per
    /// NodeSync run.
    /// </summary>
    public FileSystemRights? CurrentDeniedRights => S.CurrentDeniedRights.Value;

    /// <summary>
    /// The <see cref="LocalAccess"/> the file's own bytes warrant but
    /// lack, if the correction applies: state is
    /// in-sync (a registered locked file's lock IS its content
    /// protection — mode and recorded base stay put through it), locked
    /// file whose denied
    /// DACL differs from <see cref="LocalAccess.Locked"/>, or tracked
    /// open file carrying leftover deny ACEs (the ViewerNotInSync yield).
    /// One correction for both directions: a viewer's modification of a
    /// stale snapshot strips its own locking, and the outward write
    /// re-locks it directly. Absent <see cref="CurrentDeniedRights"/>
    /// never writes.
    /// </summary>
    public LocalAccess? LocalAccessCorrection
    {
      get
      {
        // Absent denied rights means nothing was observed, so no correction is proposed; only a
        // known, differing deny set yields a target.
        if (CurrentDeniedRights is not { } denied) return null;
        var wanted = this.WantedLocalAccess;
        // Open wants no deny ACEs at all, so any leftover deny rights on an open file count as a
        // mismatch and produce Open.
        var wantedDenied = wanted == LocalAccess.Locked
          ? AclHelper.ViewOnlyDenyRights(this.File.IsDirectory)
          : 0;
        // Equal rights return null so an already-correct file is not rewritten; a differing set
        // returns the wanted state, whichever direction that is.
        return denied != wantedDenied ? wanted : null;
      }
    }

    /// <summary>
    /// Live file id differs from the marked node's recorded id — live
    /// disagreement with a live-side record (NAME-anchored carve-out):
    /// always a foreign occupant, whose disposition follows the mode gate
    /// upstream.
    /// </summary>
    public bool FileIdMismatch =>
      S.Remote.MarkedNode?.LocalNodeInfo is { } info && this.File.FileId != info.FileId;

    /// <summary>
    /// Liveness probe of the marked node's last-known path
    /// — observed-only, memoised, and called only from rules that
    /// care about destination collisions. It reports <i>a</i> live file
    /// there, not necessarily the marked one (a different occupant can
    /// sit there between observation and its rename) — read it as "the
    /// marked path may be occupied".
    /// </summary>
    public bool HasDifferentLiveMarkedFile => S.HasDifferentLiveMarkedFile.Value;

    /// <summary>
    /// The live file's node whose owning journal (and mount node, if any)
    /// differs from its named parent node's live anchor — a node-level
    /// relationship that holds in both anchor modes (the journal is the
    /// target's own root journal at the modern floor, the hosting one
    /// below it). The case where the live file's parent node's journal is
    /// its own node's mounted root — and its own journal is the origin's
    /// or the marked viewer's — is the one exception (own-conduit
    /// origin-mounted directory). Observed-only, computed on use.
    /// </summary>
    public bool LocalParentDiverged =>
      this.File.ParentIdentity is { } localParent &&
      (this.RemoteParentNode is not { } remoteParent ||
      !SameParent(localParent, remoteParent));

    /// <summary>
    /// Parents match on same NodeId and journal, or when the local parent's mounted root journal is
    /// the remote parent's journal; an empty mounted root never matches this second way.
    /// </summary>
    private static bool SameParent(FileIdentityV4 localParent, Node remoteParent) =>
      (localParent.NodeId == remoteParent.NodeId &&
      localParent.JournalId == remoteParent.Reference.JournalId) ||
      (localParent.MountedRootJournalId != Guid.Empty &&
      localParent.MountedRootJournalId == remoteParent.Reference.JournalId);

    /// <summary>
    /// Live file is a replacement (fresh file id on a published path)
    /// with no collision or access explanation.
    /// </summary>
    public bool IsReplacementFile =>
      RemoteCurrentNode?.LocalNodeInfo is { } info && info.FileId != File.FileId &&
      this.S.Collision is null;

    /// <summary>
    /// Loud exclusion marker present: not-in-sync unreserved
    /// placeholder. In remote-driven mode this backs the unstamped
    /// self-exclusion check and unconditionally forecloses applying a
    /// remote change. A resolving LNE pin
    /// (<see cref="HasResolvingPinMarker"/>) does not foreclose: it
    /// stamps identity and becomes tracked like any other resolution.
    /// </summary>
    public bool HasLoudExclusionMarker =>
      File is { IsPlaceholder: true, InSync: false, Identity: null };

    /// <summary>
    /// The only disagreement is a resolving LNE pin: the file is not
    /// excluded (no loud marker, no self reason), only the local pin
    /// record contradicts server hydration.
    /// </summary>
    public bool HasResolvingPinMarker => File.IsPinStateExcluded && !IsExcluded;

    public override ExclusionReason ExclusionReason
    {
      get
      {
        // Self reasons win first: a hidden, linked or pattern-excluded file reports that reason
        // even when it is also a read-only viewer or a stowaway.
        var reason = SelfExclusionReason(File, this.S.IsInSyncRoot, this.S.RootNodeRole);
        if (reason != ExclusionReason.None) return reason;
        // A read-only viewer is excluded when the file is untracked, or when it is tracked but out
        // of sync and its bytes diverged; a tracked in-sync viewer file stays included.
        if (this.Access is { Permissions: Permissions.Read } &&
            (!this.IsTracked || (!this.File.InSync && this.S.ViewerContentDiverged))) return ExclusionReason.ViewerNotInSync;
        return this.IsSharedRootStowaway ? ExclusionReason.SharedRootStowaway : ExclusionReason.None;
      }
    }

    // Project representative — a derived classifier, not truth;
    // absent stored markers it is inert. A NO_PARENT file whose
    // journal+handle own a shared root directory, where no normal-node
    // context explains the file: not the app root dir (cached or
    // fallback mount node), not a directory inside that cached root
    // dir (own journal+handle = its node's mount node handle), and not
    // a directory inside a locally mounted root dir (own journal =
    // marked handle journal).
    private bool IsSharedRootStowaway
    {
      get
      {
        // Only a file whose parent sits directly in the hinted shared journal, with no mounted
        // root on the parent, can be a stowaway; a missing hint makes the check inert.
        if (File.ParentIdentity is not { } parent ||
          S.SharedRootJournalIdHint is not { } sharedJournal ||
          parent.JournalId != sharedJournal ||
          parent.MountedRootJournalId != Guid.Empty) return false;
        // A file carrying its own non-empty mounted root while the marked node has none sits
        // inside a locally mounted root directory, which explains it.
        if (S.Remote.MarkedNode?.MountedRoot is null && File.Identity?.MountedRootJournalId is { } mounted && mounted != Guid.Empty) return false;
        // Either the marked node's journal or the file's own journal matching the shared journal
        // explains the file as a normal node, so both must differ.
        return S.Remote.MarkedNode?.Reference.JournalId != sharedJournal &&
          File.Identity?.JournalId != sharedJournal;
      }
    }

    protected override string DescribeLocal()
    {
      return $"local: fileId=`{File.FileId}` path=`{File.Path}` dir=`{File.IsDirectory}` placeholder=`{File.IsPlaceholder}`" +
        $" inSync=`{File.InSync}` dehydrated=`{File.IsDehydrated}` pinExcluded=`{File.IsPinStateExcluded}`" +
        $" hidden=`{File.IsHidden}` reparseLink=`{File.IsReparseLink}` hardLinks=`{File.HasHardLinks}`" +
        $" size=`{File.Size}` usn=`{File.Usn}` tracked=`{this.IsTracked}` fileIdMismatch=`{this.FileIdMismatch}`" +
        $" wantedAccess=`{this.WantedLocalAccess}`" +
        $" replacement=`{this.IsReplacementFile}` identity={Describe(File.Identity)} parentIdentity={Describe(File.ParentIdentity)}";
    }
  }

  internal sealed class NoLocal : ReconcileFacts
  {
    internal NoLocal(ReconciliationSnapshot snapshot) : base(snapshot) { }

    /// <summary>
    /// With no live file the local side always reads as Deleted, and there is nothing to exclude.
    /// </summary>
    public override LocalChangeType LocalChange => LocalChangeType.Deleted;
    public override ExclusionReason ExclusionReason => ExclusionReason.None;

    // The path a download would occupy: tracked path, else the
    // inward move destination, else the marker-derived project path.
    public override LocalPath? ItemPath => S.ResolvedRemotePath;
    protected override string DescribeLocal() => "local: none";
  }
}
