/*
 * Decides, for one reconciled item, which transition the sync engine takes: the inline effects to
 * run now, the operation inputs to dispatch, and the terminal outcome. Classify is the main entry.
 * It tries a chain of gates in a fixed order, and each gate returns null to pass control to the
 * next, so the first non-null transition wins. If every gate passes, Content pairs the local state
 * (in sync, not in sync, gone) with the remote category (new, changed, unchanged, deleted, absent)
 * and routes the pair to one handler. Handlers turn small plan records and enums from the Resolve
 * helpers into Transition values, mostly through Dispatch. Content hashes are read through Lazy
 * wrappers, whose factories run on first access, so only the branches that await them pay for
 * them; ClassifyCorrupt is a separate entry for entries whose identity is corrupt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine
{
    /// <summary>
    /// The sync engine's decision core. Given how a file's local state diverged from its
    /// last-known state, and how the remote node changed, decides what to do about it
    /// (inline effects and dispatched operation inputs), what the file ends up as, how it
    /// is presented, and when to look at it again.
    /// </summary>
    internal static class Classifier
    {
        /// <summary>
        /// 10 × 1024 × 1024 × 1024 = 10,737,418,240 bytes. The long literal keeps the whole product
        /// in 64-bit arithmetic, because the int product would exceed Int32.MaxValue.
        /// PinMarkerCleared clears an excluded pin marker only on files at or below this size, so
        /// larger files keep the marker.
        /// </summary>
        private const long PinMarkerClearSizeLimit = 10L * 1024 * 1024 * 1024;

        /// <summary>
        /// Produced by ResolveBinding. HandleUploadExisting uses it as a case guard: a
        /// cross-journal binding is rebound with an UpdatePlaceholder and a MarkNode before the
        /// UpdateNode push, and a same-journal binding is pushed directly.
        /// </summary>
        private enum NodeBinding
        {
            SameJournal,
            CrossJournal
        }

        /// <summary>
        /// Verdicts of ResolveUntrackedMatch, declared in the order that method tests them. Each
        /// verdict maps to exactly one case of HandleUntrackedWithRemoteMatch.
        /// </summary>
        private enum UntrackedMatch
        {
            ReplacedStaleRemote,
            TypeConflict,
            ReplacementSameContent,
            ReplacementChangedContent,
            ShadowedByLivePlaceholder,
            DirectoryPair,
            AlreadyBound,
            SameContent,
            ContentConflict
        }

        /// <summary>
        /// Only viewer permissions restrict uploads. ResolveUploadAuthority returns CanUpload for
        /// any other access, and HandleUploadExisting then continues past its switch.
        /// </summary>
        private enum UploadAuthority
        {
            CanUpload,
            RestoreInSync,
            Blocked
        }

        /// <summary> The mutually-exclusive shape of a remote-update application. </summary>
        private abstract record RemoteUpdatePlan;

        /// <summary>
        /// A remote path update on a tracked file is applied locally.
        /// </summary>
        private sealed record ApplyRemotePath(
            LocalPath TargetPath,
            bool RefreshPinned,
            bool Dehydrate
        ) : RemoteUpdatePlan;

        /// <summary>
        /// A path update on a tracked file whose destination cannot be resolved yet.
        /// </summary>
        private sealed record PathPushUnresolved : RemoteUpdatePlan
        {
            /// <summary>
            /// Plan shapes without data share one instance. The consuming switches match them by
            /// type pattern, so the identity of the instance never matters.
            /// </summary>
            public static readonly PathPushUnresolved Instance = new PathPushUnresolved();
        }

        /// <summary>
        /// A path update on a tracked file whose name or parent diverged from the remote,
        /// but something already occupies the destination.
        /// </summary>
        private sealed record PathPushOccupied : RemoteUpdatePlan
        {
            public static readonly PathPushOccupied Instance = new PathPushOccupied();
        }

        /// <summary>
        /// A path update on a tracked file whose name or parent diverged from the remote
        /// and whose destination is free — dispatch the move/rename <c>UpdateNode</c>.
        /// </summary>
        private sealed record PathPushFree(
            NodeDestination Destination,
            bool IsMove,
            bool IsRename
        ) : RemoteUpdatePlan;

        /// <summary>
        /// A remote update that only refreshes the placeholder record in place.
        /// </summary>
        private sealed record RefreshInPlace(
            bool RefreshPinned,
            bool Dehydrate
        ) : RemoteUpdatePlan;

        /// <summary>
        /// The mutually-exclusive shape of resolving where a local file uploads to.
        /// </summary>
        private abstract record UploadDestination;

        /// <summary> No resolvable destination — nothing to dispatch. </summary>
        private sealed record DestinationUnresolved : UploadDestination
        {
            /// <summary>
            /// Returned when ResolveUpdateDestination finds neither a parent identity nor a remote
            /// parent node.
            /// </summary>
            public static readonly DestinationUnresolved Instance = new DestinationUnresolved();
        }

        /// <summary>
        /// Destination held by an orphan whose local file is missing
        /// (<c>rename-replace</c>): the orphan is deleted.
        /// </summary>
        private sealed record DestinationHeldByOrphan(Node Collider) : UploadDestination;

        /// <summary>
        /// Destination held by a live sibling — the local file is renamed to a conflict copy.
        /// </summary>
        private sealed record DestinationOccupied : UploadDestination
        {
            /// <summary>
            /// Returned for a move or rename of a file whose destination collision is not an orphan
            /// with a missing local file.
            /// </summary>
            public static readonly DestinationOccupied Instance = new DestinationOccupied();
        }

        /// <summary> Destination free — dispatch the update. </summary>
        private sealed record DestinationFree(
            NodeDestination Destination,
            bool IsMove,
            bool IsRename
        ) : UploadDestination;

        /// <summary> What the local side observed. </summary>
        private abstract record LocalState;

        /// <summary> A local entry, in sync. </summary>
        private sealed record LocalInSync(
            ReconcileFacts.WithLocal Facts
        ) : LocalState;

        /// <summary> A local entry, locally changed. </summary>
        private sealed record LocalNotInSync(
            ReconcileFacts.WithLocal Facts
        ) : LocalState;

        /// <summary> Nothing local. </summary>
        private sealed record LocalGone : LocalState
        {
            /// <summary>
            /// Chosen by LocalStateOf for any facts value that is not ReconcileFacts.WithLocal.
            /// </summary>
            public static readonly LocalGone Instance = new LocalGone();
        }

        /// <summary> What the remote side observed. </summary>
        private abstract record RemoteState;

        /// <summary> Unchanged remote node. </summary>
        private sealed record RemoteUnchanged(
            Node Node
        ) : RemoteState;

        /// <summary> A new remote node. </summary>
        private sealed record RemoteNew(
            Node Node
        ) : RemoteState;

        /// <summary> Changed remote node. </summary>
        private sealed record RemoteChanged(
            Node Node
        ) : RemoteState;

        /// <summary> Remote node deleted. </summary>
        private sealed record RemoteDeleted : RemoteState
        {
            /// <summary>
            /// RemoteStateOf returns this for the Deleted category whether or not a current node is
            /// present.
            /// </summary>
            public static readonly RemoteDeleted Instance = new RemoteDeleted();
        }

        /// <summary> No remote node at all. </summary>
        private sealed record RemoteAbsent : RemoteState
        {
            /// <summary>
            /// RemoteStateOf returns this when there is no current node and the category is not
            /// Deleted. For example, a New category with a null node lands here, not in RemoteNew.
            /// </summary>
            public static readonly RemoteAbsent Instance = new RemoteAbsent();
        }

        /// <summary> Routes the local × remote state pair to its handler. </summary>
        private static ValueTask<Transition> Content(ReconcileFacts facts)
        {
            // The category is computed first because RemoteStateOf needs it and the default arm
            // prints it in its reason.
            var category = CategorizeRemoteChange(facts.RemoteChange);
            var local = LocalStateOf(facts);
            var remote = RemoteStateOf(facts, category);

            // Cells are tested top to bottom with type patterns and guards. Among the state shapes
            // RemoteStateOf produces, only an in-sync local entry with RemoteAbsent reaches the
            // default arm; every other pair has its own case.
            switch (local)
            {
                // An in-sync local entry takes the remote side as authoritative.
                // HandleRemoteUpdate inspects the change flags itself, so unchanged and changed
                // nodes share it.
                case LocalInSync localInSync when remote is RemoteUnchanged remoteUnchanged:
                    return HandleRemoteUpdate(localInSync.Facts, remoteUnchanged.Node);
                case LocalInSync localInSync when remote is RemoteChanged remoteChanged:
                    return HandleRemoteUpdate(localInSync.Facts, remoteChanged.Node);
                // The full facts are passed because new-node handling consults the collision at
                // the item path, which a WithLocal view alone would not require.
                case LocalInSync _ when remote is RemoteNew remoteNew:
                    return HandleNewRemoteNode(facts, remoteNew.Node);
                case LocalInSync localInSync when remote is RemoteDeleted:
                    return ValueTask.FromResult(HandleRemoteDeleted(localInSync.Facts));

                // Local changes over an unchanged or newly seen remote node are uploaded, adopted
                // or restored, depending on upload authority and tracking.
                case LocalNotInSync localNotInSync when remote is RemoteUnchanged remoteUnchanged:
                    return HandleUploadExisting(localNotInSync.Facts, remoteUnchanged.Node);
                case LocalNotInSync localNotInSync when remote is RemoteNew remoteNew:
                    return HandleUploadExisting(localNotInSync.Facts, remoteNew.Node);
                case LocalNotInSync localNotInSync when remote is RemoteChanged remoteChanged:
                    // Both sides moved on since the mark, so content is resolved three-way against
                    // the marked hash.
                    return HandleConflict(localNotInSync.Facts, remoteChanged.Node);
                case LocalNotInSync localNotInSync when remote is RemoteDeleted:
                    return ValueTask.FromResult(HandleRemoteDeleted(localNotInSync.Facts));
                // A local change with no remote node at all becomes an AddNode dispatch, or an
                // exclusion or a deferral.
                case LocalNotInSync localNotInSync when remote is RemoteAbsent:
                    return ValueTask.FromResult(HandleUploadNew(localNotInSync.Facts));

                case LocalGone _ when remote is RemoteNew remoteNew:
                    return HandleNewRemoteNode(facts, remoteNew.Node);
                // A remote change beats a local delete: the node is materialised again as a
                // placeholder.
                case LocalGone _ when remote is RemoteChanged remoteChanged:
                    return ValueTask.FromResult(
                        HandleCreatePlaceholder(facts, remoteChanged.Node)
                    );
                case LocalGone _ when remote is RemoteDeleted:
                    return ValueTask.FromResult(
                        Transition.NoOp("both sides deleted")
                    );
                // With RemoteAbsent, HandleLocalDeleted finds no current node and returns its
                // "nothing to do" NoOp.
                case LocalGone _ when remote is RemoteUnchanged:
                    return ValueTask.FromResult(HandleLocalDeleted(facts));
                case LocalGone _ when remote is RemoteAbsent:
                    return ValueTask.FromResult(HandleLocalDeleted(facts));

                default:
                    return ValueTask.FromResult(
                        Transition.Deferred(
                            $"unhandled matrix cell: {facts.LocalChange} x {category}",
                            Retrigger.Unreachable
                        )
                    );
            }
        }

        /// <summary>
        /// Only LocalChangeType.InSync counts as in sync; every other local change value becomes
        /// LocalNotInSync.
        /// </summary>
        private static LocalState LocalStateOf(ReconcileFacts facts) =>
            facts is ReconcileFacts.WithLocal local
                ? (local.LocalChange == LocalChangeType.InSync
                    ? new LocalInSync(local)
                    : new LocalNotInSync(local))
                : LocalGone.Instance;

        /// <summary>
        /// Arms are tried in order. Deleted wins regardless of the node; any other category with a
        /// null node is Absent. The last arm maps a non-null node with a category value not listed
        /// above to Unchanged.
        /// </summary>
        private static RemoteState RemoteStateOf(ReconcileFacts facts, RemoteCategory category)
        {
            var node = facts.RemoteCurrentNode;
            return (category, node) switch
            {
                (RemoteCategory.New, not null) => new RemoteNew(node),
                (RemoteCategory.Changed, not null) => new RemoteChanged(node),
                (RemoteCategory.Unchanged, not null) => new RemoteUnchanged(node),
                (RemoteCategory.Deleted, _) => RemoteDeleted.Instance,
                (_, null) => RemoteAbsent.Instance,
                (_, not null) => new RemoteUnchanged(node),
            };
        }

        /// <summary>
        /// Every handler outcome that does work goes through here, so they all share the Working
        /// terminal with the given effects and dispatched inputs.
        /// </summary>
        private static Transition Dispatch(
            IReadOnlyList<InlineAction> effects,
            IReadOnlyList<OperationInput> dispatched,
            string reason)
        {
            return Transition.Working(reason, effects, dispatched);
        }

        /// <summary>
        /// Handles a local entry that is gone while the remote node is unchanged or absent. It
        /// resolves in order: recreate after a remote change, no node, excluded name, shadowing
        /// placeholder, viewer, then the delete evaluation.
        /// </summary>
        private static Transition HandleLocalDeleted(ReconcileFacts facts)
        {
            var remoteChange = facts.RemoteChange;

            // A remote content or path change takes precedence over the local deletion and
            // recreates the placeholder.
            if (remoteChange.HasFlag(RemoteChangeType.ContentChanged) ||
                remoteChange.HasFlag(RemoteChangeType.PathChanged))
            {
                if (facts.RemoteCurrentNode is { } node)
                {
                    return HandleCreatePlaceholder(facts, node);
                }
            }

            var remote = facts.RemoteCurrentNode;
            if (remote is null)
            {
                return Transition.NoOp("local deleted, no remote node — nothing to do");
            }

            // A name matched by the exclusion patterns never syncs, so its local deletion is not
            // pushed to the remote.
            if (NamePatterns.IsExcludedName(remote.Name))
            {
                return Transition.NoOp("excluded file deleted locally — don't push delete to remote");
            }

            // Dup-name stale mark: another live placeholder occupies the expected path.
            var collision = facts.Collision;
            // A live placeholder with a different identity sits at the expected path. The missing
            // entry is a shadow of it, not a real delete.
            if (collision is not null && collision.ColliderIsPlaceholder &&
                collision.ColliderIdentityAlive)
            {
                return Transition.NoOp(
                    "stale mark — different placeholder occupies expected path (dup-name shadow)");
            }

            // A viewer cannot delete remotely, so the node is re-materialised locally instead of
            // being deleted.
            if (facts.Access is { Permissions: Permissions.Viewer })
            {
                return HandleCreatePlaceholder(facts, remote);
            }

            // The file id comes from the marked node's local info when the mark exists, and
            // otherwise from the file that triggered the reconcile.
            var id = facts.RemoteMarkedNode?.LocalNodeInfo?.FileId ?? facts.TriggerFileId;

            return Dispatch(
                Array.Empty<InlineAction>(),
                new OperationInput[]
                {
                    new EvaluateDeleteRootInput
                    {
                        // The delete root is evaluated for the current remote node. Path falls
                        // back to an empty string when the item path is unresolved, and Origin
                        // defaults to Discovered unless a delete origin was carried in.
                        Node = remote,
                        Path = facts.ItemPath?.ToString() ?? "",
                        FileId = id,
                        ParentFileId = facts.RemoteParentNode?.LocalNodeInfo?.FileId,
                        Origin = facts.CarriedDeleteOrigin ?? DeleteOrigin.Discovered,
                    },
                },
                "local deleted, remote unchanged — evaluate the delete root");
        }

        /// <summary>
        /// Content routes in-sync entries here too. Those fail the NotInSync test and are deleted,
        /// so only changed entries with content to preserve survive a remote delete.
        /// </summary>
        private static Transition HandleRemoteDeleted(ReconcileFacts.WithLocal facts)
        {
            var local = facts.File;
            if (facts.LocalChange == LocalChangeType.NotInSync && local.HasContentToPreserve)
            {
                // The identity is stripped so the entry no longer binds the deleted node, and a
                // fresh reconcile of the same file id is dispatched to process it without that
                // binding.
                return Dispatch(
                    new[] { new StripIdentityAction(local.FileId) },
                    new OperationInput[] { ReconcileItemFor(local.FileId) },
                    "remote deleted + local NotInSync — strip identity and re-upload as new");
            }

            return Transition.Gone(
                "remote deleted + nothing local to preserve — delete local",
                new InlineAction[] { new DeleteLocalAction(local.FileId) });
        }

        /// <summary>
        /// A file whose mark points to a different live file (the dup-name shadow).
        /// A directory strips its identity and keeps its children; a file with local
        /// changes strips its identity and is reconciled again; anything else is deleted.
        /// </summary>
        internal static Transition HandleStaleDuplicate(ReconcileFacts.WithLocal facts)
        {
            var local = facts.File;
            // Directories always strip rather than delete, whatever their local change, so their
            // children are not removed along with them.
            if (local.IsDirectory)
            {
                return Dispatch(
                    new[] { new StripIdentityAction(local.FileId) },
                    new OperationInput[] { ReconcileItemFor(local.FileId) },
                    "G3: stale duplicate directory — strip identity (preserve children)");
            }

            // The same strip-and-reconcile pair as for directories applies to a changed file with
            // content to preserve.
            if (facts.LocalChange == LocalChangeType.NotInSync && local.HasContentToPreserve)
            {
                return Dispatch(
                    new[] { new StripIdentityAction(local.FileId) },
                    new OperationInput[] { ReconcileItemFor(local.FileId) },
                    "G3: stale duplicate with local changes — preserve as conflict copy");
            }

            return Transition.Gone(
                "G3: stale duplicate, nothing to preserve — delete",
                new InlineAction[] { new DeleteLocalAction(local.FileId) });
        }

        /// <summary>
        /// A new remote node is placed according to what already occupies its path. Nothing there
        /// creates a placeholder; an untracked entry, or a placeholder bound to no node, goes
        /// through untracked handling; a dead identity is reused; a live identity forces a conflict
        /// name.
        /// </summary>
        private static async ValueTask<Transition> HandleNewRemoteNode(
            ReconcileFacts facts, Node node)
        {
            var collision = facts.Collision;
            if (collision is null)
            {
                return HandleCreatePlaceholder(facts, node);
            }

            if (!collision.ColliderIsPlaceholder || collision.ColliderBindsNoNode)
            {
                // Untracked, or a placeholder that names no node — decided as untracked.
                return await HandleUntrackedCollision(facts, node, collision).ConfigureAwait(false);
            }

            // The collider is a placeholder bound to a node, but its identity is no longer alive,
            // so it can be repointed at the new node.
            if (!collision.ColliderIdentityAlive)
            {
                return HandleDeadIdentityCollision(facts, node, collision);
            }

            return HandleTrackedCollision(facts, node);
        }

        private static async ValueTask<Transition> HandleUntrackedCollision(
            ReconcileFacts facts, Node node, CollisionInfo collision)
        {
            // Both paths are needed: the item path names the conflict copy, and the parent path
            // receives the new placeholder. A missing one defers until the next remote change.
            if (facts.ItemPath is not { } collisionPath ||
                facts.ParentPath is not { } collisionParent)
            {
                return Transition.Deferred(
                    "untracked collider — no resolvable path for the item",
                    Retrigger.RemoteChange);
            }

            // The leaf of the item path is the collider's name; it is used for the exclusion test
            // and the mark.
            var colliderName = collisionPath.Name;
            if (NamePatterns.IsExcludedName(colliderName))
            {
                return Transition.NoOp(
                    "untracked collider has excluded name — leave as-is");
            }

            // The rename is listed before the create, so the collider moves to a conflict name
            // before the placeholder takes the original one. For example, docs/report.txt is
            // renamed to docs/report (2).txt before sanitizing.
            if (!collision.ColliderSameType)
            {
                return Dispatch(
                    new InlineAction[]
                    {
                        new RenameToConflictAction(
                            collision.ColliderFileId,
                            ConflictPath(collisionPath)),
                        new CreatePlaceholderAction(
                            node,
                            collisionParent,
                            SetInSync: false,
                            LeafNameOverride: null),
                    },
                    Array.Empty<OperationInput>(),
                    "new remote + untracked collider, type mismatch — rename collider, create placeholder");
            }

            // The type check passed, so a directory node here means the collider is a directory
            // too. It is converted in place and scanned instead of being renamed.
            if (node.NodeType == NodeType.Directory)
            {
                // Directory merge: adopt the local directory, mark it against the remote
                // node and scan it.
                return Dispatch(
                    new InlineAction[]
                    {
                        new ConvertToPlaceholderAction(
                            collision.ColliderFileId,
                            node,
                            SetInSync: true),
                        new MarkNodeAction(
                            node,
                            collision.ColliderFileId,
                            colliderName),
                    },
                    new OperationInput[]
                    {
                        ReconcileDirectoryFor(node, collision.ColliderFileId),
                    },
                    "new remote + untracked collider, directory — merge (adopt directory)");
            }

            // A null local probe or a null remote hash makes this false, so unknown hashes fall
            // through to the conflict branch below.
            if (await ContentHashesMatch(
                collision.ColliderContentHash, facts.CurrentContentHash).ConfigureAwait(false))
            {
                // Files already identical — no upload; adopt the local file,
                // mark against the remote node.
                return Dispatch(
                    new InlineAction[]
                    {
                        new ConvertToPlaceholderAction(
                            collision.ColliderFileId,
                            node,
                            SetInSync: true),
                        new MarkNodeAction(
                            node,
                            collision.ColliderFileId,
                            colliderName),
                    },
                    Array.Empty<OperationInput>(),
                    "new remote + untracked collider, hashes match — merge (adopt local file)");
            }

            // Differing content is handled like a type mismatch: the local file keeps its bytes
            // under the conflict name and the remote takes the original name.
            return Dispatch(
                new InlineAction[]
                {
                    new RenameToConflictAction(
                        collision.ColliderFileId,
                        ConflictPath(collisionPath)),
                    new CreatePlaceholderAction(
                        node,
                        collisionParent,
                        SetInSync: false,
                        LeafNameOverride: null),
                },
                Array.Empty<OperationInput>(),
                "new remote + untracked collider, hashes differ — conflict, remote wins name");
        }

        /// <summary>
        /// The dead placeholder is updated to the new node with Usn.Zero and set in sync, then
        /// marked. A directory node also gets a scan of its contents.
        /// </summary>
        private static Transition HandleDeadIdentityCollision(
            ReconcileFacts facts, Node node, CollisionInfo collision)
        {
            var dispatched = new List<OperationInput>();
            if (node.NodeType == NodeType.Directory)
            {
                dispatched.Add(ReconcileDirectoryFor(node, collision.ColliderFileId));
            }

            // The mark name is the leaf of the item path when it is non-empty; otherwise it is the
            // node's own name.
            var name = facts.ItemPath?.Name is { Length: > 0 } pathName
                ? pathName
                : node.Name;

            return Dispatch(
                new InlineAction[]
                {
                    new UpdatePlaceholderAction(
                        collision.ColliderFileId,
                        node,
                        Usn: Usn.Zero,
                        SetNotInSync: false,
                        SetInSync: true),
                    new MarkNodeAction(
                        node,
                        collision.ColliderFileId,
                        name),
                },
                dispatched,
                collision.IsSelfMatch
                    ? "identity already names this node, mark missing — re-mark"
                    : "dead identity collider — identity update (mount conversion §7.7)");
        }

        private static Transition HandleTrackedCollision(
            ReconcileFacts facts, Node node)
        {
            // A live tracked collider is left alone, and the new node gets a placeholder beside it
            // under a conflict name.
            return HandleCreatePlaceholderWithConflictName(facts, node);
        }

        private static Transition HandleCreatePlaceholder(ReconcileFacts facts, Node node)
        {
            // Without a resolvable parent directory, nothing can be created; the item waits for
            // the next remote change.
            if (facts.ParentPath is not { } parentPath)
            {
                return Transition.Deferred(
                    "create placeholder — no resolvable parent directory",
                    Retrigger.RemoteChange);
            }

            // The third argument is SetInSync, passed positionally: directory placeholders start
            // in sync and file placeholders do not.
            return Dispatch(
                new InlineAction[]
                {
                    new CreatePlaceholderAction(
                        node,
                        parentPath,
                        node.NodeType == NodeType.Directory,
                        LeafNameOverride: null),
                },
                Array.Empty<OperationInput>(),
                "create placeholder for remote node");
        }

        private static Transition HandleCreatePlaceholderWithConflictName(
            ReconcileFacts facts, Node node)
        {
            if (facts.ParentPath is not { } parentPath)
            {
                return Transition.Deferred(
                    "create conflict-named placeholder — no resolvable parent directory",
                    Retrigger.RemoteChange);
            }

            // The leaf is the replica name for the node, passed through ConflictLeaf, so a node
            // named a.txt is created as a (2).txt before sanitizing.
            return Dispatch(
                new InlineAction[]
                {
                    new CreatePlaceholderAction(
                        node,
                        parentPath,
                        SetInSync: false,
                        LeafNameOverride: ConflictLeaf(LocalName.ForNewReplica(node))),
                },
                Array.Empty<OperationInput>(),
                "tracked collider with live identity — create placeholder with conflict name");
        }

        private static async ValueTask<Transition> HandleConflict(
            ReconcileFacts.WithLocal facts, Node node)
        {
            var local = facts.File;
            // Directories carry no content, so they skip hashing and resolve as NoOp; files get a
            // three-way comparison of the local, current remote and marked hashes.
            var contentResolution = local.IsDirectory
                ? ContentResolution.NoOp
                : await ResolveContent(
                    local.ContentHash,
                    facts.CurrentContentHash,
                    facts.MarkedContentHash).ConfigureAwait(false);
            // A true conflict with local work to keep takes the conflict-copy route. A conflict
            // without content to preserve falls through to the apply-remote path below, with
            // SetInSync true.
            if (contentResolution == ContentResolution.Conflict && local.HasContentToPreserve)
            {
                var remoteChange = facts.RemoteChange;
                // The new placeholder goes into the remote's target folder when the remote path
                // changed, and otherwise into the local entry's current folder.
                var enclosingFolder = remoteChange.HasFlag(RemoteChangeType.PathChanged)
                    ? ParentPath(ComputeTargetPath(facts, node))
                    : ParentPath(local.Path);
                // The order matters: the identity is stripped before the rename, so the moved file
                // no longer binds the node that the new placeholder will represent.
                return Dispatch(
                    new InlineAction[]
                    {
                        new StripIdentityAction(local.FileId),
                        new RenameToConflictAction(local.FileId, local.Path),
                        new CreatePlaceholderAction(node, enclosingFolder, SetInSync: false, LeafNameOverride: null),
                    },
                    Array.Empty<OperationInput>(),
                    "content CONFLICT — move aside, create placeholder (§6)");
            }

            // The path result is computed against the same target path that the rename below uses.
            var resolution = ResolvePath(facts, node);
            var actions = new List<InlineAction>();
            var targetPath = ComputeTargetPath(facts, node);
            if (resolution == PathResolution.RenameLocal)
            {
                actions.Add(new RenameLocalAction(local.FileId, targetPath));
            }

            // A renamed entry gets Usn.Zero in its placeholder update; an unrenamed one keeps its
            // local Usn.
            var usn = resolution == PathResolution.RenameLocal
                ? Usn.Zero
                : local.Usn;
            // Flag mapping by content result: RemoteWins gives NotInSync true and InSync true;
            // LocalWins gives both false; NoOp, Converged and an unpreserved Conflict give
            // NotInSync false and InSync true.
            var setNotInSync = contentResolution == ContentResolution.RemoteWins;
            var setInSync = contentResolution != ContentResolution.LocalWins;
            actions.Add(new UpdatePlaceholderAction(
                local.FileId,
                node,
                usn,
                SetNotInSync: setNotInSync,
                SetInSync: setInSync));
            // The mark uses the target path's leaf name, even when the resolution is PushPath and
            // no local rename was added.
            actions.Add(new MarkNodeAction(node, local.FileId, targetPath.Name));

            // Only a directory whose journal changed is rescanned; files and other directories
            // dispatch nothing.
            var dispatched = local.IsDirectory
                    && facts.RemoteChange.HasFlag(RemoteChangeType.JournalChanged)
                ? new List<OperationInput>(1)
                {
                    ReconcileDirectoryFor(node, local.FileId),
                }
                : new List<OperationInput>();

            return Dispatch(
                actions,
                dispatched,
                $"content {contentResolution}, path {resolution} — apply remote + re-reconciliation");
        }

        /// <summary>
        /// A locally changed entry whose remote node is unchanged or new: upload it,
        /// restore its in-sync state, or adopt the remote match.
        /// </summary>
        private static async ValueTask<Transition> HandleUploadExisting(
            ReconcileFacts.WithLocal facts, Node node)
        {
            var local = facts.File;
            // An entry already carrying the excluded pin state is not uploaded again.
            if (local.IsPinStateExcluded)
            {
                return Transition.NoOp("cannot upload — already excluded");
            }

            // The switch has no CanUpload case, so non-viewers and viewers with upload rights
            // continue to the tracking checks below.
            switch (ResolveUploadAuthority(facts))
            {
                case UploadAuthority.RestoreInSync:
                    // Viewer whose content matches the remote: restore the in-sync flag
                    // without an upload.
                    return Dispatch(
                        new[] { new UpdatePlaceholderAction(local.FileId, node, local.Usn, SetNotInSync: false, SetInSync: true) },
                        Array.Empty<OperationInput>(),
                        "viewer + content matches remote — restore in-sync flag");
                case UploadAuthority.Blocked:
                    return Transition.NoOp("viewer permissions — cannot upload");
            }

            // An untracked entry cannot be pushed as an update; it is matched against the node by
            // type, replacement, shadowing and content.
            if (!facts.IsTracked)
            {
                return await HandleUntrackedWithRemoteMatch(facts, node).ConfigureAwait(false);
            }

            // Both the destination and the binding are computed up front because the
            // DestinationFree cases are split by binding in their guards.
            var destination = await ResolveDestination(facts, node).ConfigureAwait(false);
            var binding = ResolveBinding(local, node);
            switch (destination)
            {
                case DestinationUnresolved:
                    return Transition.Deferred(
                        "tracked + parent unresolved for UpdateNode",
                        Retrigger.ParentReconciled);
                case DestinationHeldByOrphan held:
                    // The orphan is deleted remotely with EngineCleanup origin. The local file is
                    // untouched and no re-reconcile is dispatched here.
                    return Dispatch(
                        Array.Empty<InlineAction>(),
                        new OperationInput[]
                        {
                            new EvaluateDeleteRootInput
                            {
                                Node = held.Collider,
                                Path = local.Path.ToString(),
                                FileId = held.Collider.LocalNodeInfo?.FileId,
                                Origin = DeleteOrigin.EngineCleanup,
                            },
                        },
                        "destination held by an orphan whose local file was replaced (`rename-replace` - move /Y) — delete it");
                case DestinationOccupied:
                    // The local file is renamed aside and reconciled again under its new name
                    // instead of being pushed onto the occupied destination.
                    return Dispatch(
                        new[] { new RenameToConflictAction(local.FileId, local.Path) },
                        new[] { ReconcileItemFor(local.FileId) },
                        "tracked + NotInSync, destination occupied by a live sibling — rename to conflict copy");
                case DestinationFree free when binding == NodeBinding.CrossJournal:
                    // The rebind runs inline before the dispatched push: the placeholder is
                    // updated with both sync flags false, then marked under the node's name.
                    return Dispatch(
                        new InlineAction[]
                        {
                            new UpdatePlaceholderAction(
                                local.FileId,
                                node,
                                local.Usn,
                                SetNotInSync: false,
                                SetInSync: false),
                            new MarkNodeAction(node, local.FileId, node.Name),
                        },
                        new[] { PushUpdateNode(local, node, free) },
                        "tracked + NotInSync, mark in another journal — rebind then dispatch UpdateNode");
                case DestinationFree free when binding == NodeBinding.SameJournal:
                    return Dispatch(
                        Array.Empty<InlineAction>(),
                        new[] { PushUpdateNode(local, node, free) },
                        "tracked + NotInSync — dispatch UpdateNode");
                default:
                    return Transition.Deferred(
                        $"unhandled upload verdict: {destination}",
                        Retrigger.Unreachable);
            }
        }

        private static Transition HandleUploadNew(ReconcileFacts.WithLocal facts)
        {
            // Same exclusion guard as HandleUploadExisting: an entry already pinned as excluded is
            // not uploaded.
            var local = facts.File;
            if (local.IsPinStateExcluded)
            {
                return Transition.NoOp("cannot upload — already excluded");
            }

            // The target journal is read-only: exclude instead of dispatching AddNode.
            if (facts.IsReadOnly)
            {
                // Instead of a failed upload, the file is given the excluded pin state.
                // PinMarkerCleared later clears that state once the file is no longer excluded.
                return Dispatch(
                    new[] { new SetExcludedPinStateAction(local.FileId) },
                    Array.Empty<OperationInput>(),
                    "cannot upload to target journal — exclude");
            }

            if (facts.RemoteParentNode is null)
            {
                // A parent that carries an identity retries later; otherwise wait for
                // the parent to be reconciled.
                return local.ParentIdentity is not null
                    ? Transition.Deferred(
                        "untracked + no remote match + parent addresses a home that does not answer",
                        Retrigger.After())
                    : Transition.Deferred(
                        "untracked + no remote match + parent unresolved",
                        Retrigger.ParentReconciled);
            }

            // A parent under a mounted root adds the node to that root's journal.
            var home = facts.RemoteParentNode.MountedRoot;
            // Under a mounted root, the root's journal id is used as both the journal and the
            // parent id. Otherwise the parent's reference journal and node id are used.
            var (journalId, parentId) = home is null
                ? (facts.RemoteParentNode.Reference.JournalId, facts.RemoteParentNode.NodeId)
                : (home.JournalId, home.JournalId);
            // The node name sent with AddNode is the local leaf name, and the full local path,
            // entry and Usn travel with it.
            return Dispatch(
                Array.Empty<InlineAction>(),
                new OperationInput[]
                {
                    new AddNodeInput
                    {
                        FileId = local.FileId,
                        NodeDestination = new NodeDestination
                        {
                            JournalId = journalId,
                            Name = local.Path.Name,
                            ParentId = parentId,
                        },
                        FullPath = local.Path.ToString(),
                        FileSystemEntry = local.Entry,
                        Usn = local.Usn,
                    },
                },
                "untracked + no remote match — dispatch AddNode");
        }

        /// <summary>
        /// An untracked local entry that matches a remote node: decide between
        /// replacement, adoption and conflict.
        /// </summary>
        private static async ValueTask<Transition> HandleUntrackedWithRemoteMatch(
            ReconcileFacts.WithLocal facts, Node node)
        {
            var local = facts.File;

            // The verdict is computed once, and each case below turns it into effects and
            // dispatches without re-testing the facts.
            var verdict = await ResolveUntrackedMatch(facts, node).ConfigureAwait(false);
            switch (verdict)
            {
                case UntrackedMatch.ReplacedStaleRemote:
                    // Replacement of a different type: delete the stale remote node, then
                    // process the local entry again as new.
                    return Dispatch(
                        Array.Empty<InlineAction>(),
                        new OperationInput[]
                        {
                            new EvaluateDeleteRootInput
                            {
                                Node = node,
                                Path = local.Path.ToString(),
                                FileId = local.FileId,
                                Origin = DeleteOrigin.EngineCleanup,
                            },
                            ReconcileItemFor(local.FileId),
                        },
                        "replacement + type mismatch — delete stale remote, then re-process local as new");

                case UntrackedMatch.TypeConflict:
                    // The local entry is renamed aside and the node is created in the local
                    // entry's folder under its own name.
                    return Dispatch(
                        new InlineAction[]
                        {
                            new RenameToConflictAction(local.FileId, local.Path),
                            new CreatePlaceholderAction(node, ParentPath(local.Path), SetInSync: false, LeafNameOverride: null),
                        },
                        Array.Empty<OperationInput>(),
                        "untracked + name match, type mismatch — rename local, create placeholder");

                case UntrackedMatch.ReplacementSameContent:
                    // Same content — adopt the node without uploading.
                    return Dispatch(
                        new InlineAction[]
                        {
                            new ConvertToPlaceholderAction(local.FileId, node, SetInSync: true),
                            new MarkNodeAction(node, local.FileId, local.Path.Name),
                        },
                        Array.Empty<OperationInput>(),
                        "replacement + hashes match — merge (adopt node, no upload)");

                case UntrackedMatch.ReplacementChangedContent:
                    // The node is adopted without the in-sync flag, and a reconcile of the same
                    // file id is dispatched so the differing content is processed again.
                    return Dispatch(
                        new InlineAction[]
                        {
                            new ConvertToPlaceholderAction(local.FileId, node, SetInSync: false),
                            new MarkNodeAction(node, local.FileId, local.Path.Name),
                        },
                        new[] { ReconcileItemFor(local.FileId) },
                        "replacement + hashes differ — adopt node, trigger upload");

                case UntrackedMatch.ShadowedByLivePlaceholder:
                    // Another live placeholder already holds this node: never adopt.
                    return Transition.NoOp(
                        "untracked + name match — node already marked to live placeholder (dup-name shadow)");

                case UntrackedMatch.DirectoryPair:
                    // Directory merge: adopt the local directory, mark it against the
                    // remote node and scan it.
                    return Dispatch(
                        new InlineAction[]
                        {
                            new ConvertToPlaceholderAction(local.FileId, node, SetInSync: true),
                            new MarkNodeAction(node, local.FileId, local.Path.Name),
                        },
                        new[] { ReconcileDirectoryFor(node, local.FileId) },
                        "untracked + name match, directory — merge (adopt directory)");

                case UntrackedMatch.AlreadyBound:
                    // The node already carries this file id — convert.
                    return Dispatch(
                        new InlineAction[] { new ConvertToPlaceholderAction(local.FileId, node, SetInSync: true) },
                        Array.Empty<OperationInput>(),
                        "untracked + file id match — convert (already marked)");

                case UntrackedMatch.SameContent:
                    return Dispatch(
                        new InlineAction[]
                        {
                            new ConvertToPlaceholderAction(local.FileId, node, SetInSync: true),
                            new MarkNodeAction(node, local.FileId, local.Path.Name),
                        },
                        Array.Empty<OperationInput>(),
                        "untracked + name match, hashes match — merge (adopt node)");

                case UntrackedMatch.ContentConflict:
                    return Dispatch(
                        new InlineAction[]
                        {
                            new RenameToConflictAction(local.FileId, local.Path),
                            new CreatePlaceholderAction(node, ParentPath(local.Path), SetInSync: false, LeafNameOverride: null),
                        },
                        Array.Empty<OperationInput>(),
                        "untracked + name match, hashes differ — conflict copy, remote wins name");
                default:
                    return Transition.Deferred(
                        $"unhandled untracked match verdict: {verdict}",
                        Retrigger.Unreachable);
            }
        }

        private static async ValueTask<Transition> HandleRemoteUpdate(
            ReconcileFacts.WithLocal facts, Node node)
        {
            // The plan resolution may await the destination collision probe, and every other step
            // here is synchronous.
            var local = facts.File;
            var plan = await ResolveRemoteUpdate(facts, node).ConfigureAwait(false);
            switch (plan)
            {
                case ApplyRemotePath applyPath:
                    // The rename runs first, and the refresh actions mark the node under the
                    // target's leaf name, so the mark matches the name on disk after the move.
                    return Dispatch(
                        new InlineAction[]
                        {
                            new RenameLocalAction(local.FileId, applyPath.TargetPath),
                        }.Concat(RefreshPlaceholderActions(
                            local,
                            node,
                            onDiskName: applyPath.TargetPath.Name,
                            refreshPinned: applyPath.RefreshPinned,
                            dehydrate: applyPath.Dehydrate)).ToArray(),
                        applyPath.RefreshPinned
                            ? new OperationInput[] { new ProactiveHydrateInput { FileId = local.FileId } }
                            : (IReadOnlyList<OperationInput>)Array.Empty<OperationInput>(),
                        applyPath.RefreshPinned
                            ? "remote PathChanged + ContentChanged + pinned — RenameLocal, unpin, dehydrate, re-pin, dispatch Hydrate"
                            : applyPath.Dehydrate
                                ? "remote PathChanged + ContentChanged — RenameLocal + UpdatePlaceholder + dehydrate + mark"
                                : "remote PathChanged — RenameLocal + UpdatePlaceholder + mark");
                case PathPushUnresolved:
                    // The push needs a destination parent, so it waits until the parent has been
                    // reconciled.
                    return Transition.Deferred(
                        "parent unresolved for UpdateNode (path push)",
                        Retrigger.ParentReconciled);
                case PathPushOccupied:
                    // The destination is taken by another entry, so the local file is renamed
                    // aside and reconciled again.
                    return Dispatch(
                        new[] { new RenameToConflictAction(local.FileId, local.Path) },
                        new[] { ReconcileItemFor(local.FileId) },
                        "tracked + InSync + identity diverged, destination occupied — rename to conflict copy");
                case PathPushFree free:
                    // No local effects: the local name or parent is pushed to the remote as an
                    // UpdateNode carrying the move and rename flags.
                    return Dispatch(
                        Array.Empty<InlineAction>(),
                        new OperationInput[]
                        {
                            new UpdateNodeInput
                            {
                                FileId = local.FileId,
                                Node = node,
                                IsMove = free.IsMove,
                                IsRename = free.IsRename,
                                FullPath = local.Path.ToString(),
                                FileSystemEntry = local.Entry,
                                Usn = local.Usn,
                                NodeDestination = free.Destination,
                            },
                        },
                        "tracked + InSync + identity diverged — dispatch UpdateNode");
                case RefreshInPlace refresh:
                    return RefreshInPlaceTransition(facts, node, refresh);
                default:
                    return Transition.Deferred(
                        $"unhandled remote-update plan: {plan}",
                        Retrigger.Unreachable);
            }
        }

        private static async ValueTask<RemoteUpdatePlan> ResolveRemoteUpdate(
            ReconcileFacts.WithLocal facts, Node node)
        {
            // A remote path change wins first and is applied locally. Without one, a local name or
            // parent divergence is pushed; otherwise the placeholder is refreshed in place.
            var local = facts.File;
            var remoteChange = facts.RemoteChange;
            // Changed remote content over local content is refreshed; pinned content
            // is also re-hydrated.
            var hasHydratedChangedContent =
                remoteChange.HasFlag(RemoteChangeType.ContentChanged) &&
                local.ContentHash is not null &&
                local.Entry.Attributes.IsPinned();
            var hasReplaceableContentChange =
                remoteChange.HasFlag(RemoteChangeType.ContentChanged)
                    && local.ContentHash is not null;

            if (remoteChange.HasFlag(RemoteChangeType.PathChanged))
            {
                // The remote's target path is applied even when the local name or parent also
                // diverged; that divergence is not pushed in this case.
                var targetPath = ComputeTargetPath(facts, node);
                return new ApplyRemotePath(
                    targetPath,
                    RefreshPinned: hasHydratedChangedContent,
                    Dehydrate: hasReplaceableContentChange);
            }

            // No path change on the remote: the name the node carries must agree with the disk.
            var onDiskName = local.Path.Name;
            // The name comparison passed here ignores case. ResolveDestination passes an ordinal
            // comparison for the same kind of check.
            var nameDiverged = LocalName.DivergesFrom(onDiskName, node, StringComparison.OrdinalIgnoreCase);
            // The parent divergence arrives precomputed on the facts rather than being derived
            // from the parent nodes here.
            var parentDiverged = facts.LocalParentDiverged;
            if (nameDiverged || parentDiverged)
            {
                // The destination resolves from the parent identity first, then from the remote
                // parent node; neither available means the push cannot be built yet.
                if (ResolveUpdateDestination(local, facts.RemoteParentNode) is not { } destination)
                {
                    return PathPushUnresolved.Instance;
                }

                // A file whose destination is already occupied is conflict-renamed
                // instead of pushed.
                if (!local.IsDirectory &&
                    (await facts.DestinationCollision.Value.ConfigureAwait(false)) is not null)
                {
                    return PathPushOccupied.Instance;
                }
                // IsMove follows the parent divergence and IsRename follows the name divergence,
                // so both can be true together.
                return new PathPushFree(
                    destination,
                    IsMove: parentDiverged,
                    IsRename: nameDiverged);
            }

            return new RefreshInPlace(
                RefreshPinned: hasHydratedChangedContent,
                Dehydrate: hasReplaceableContentChange);
        }

        private static Transition RefreshInPlaceTransition(
            ReconcileFacts.WithLocal facts,
            Node node,
            RefreshInPlace refresh)
        {
            var local = facts.File;
            var remoteChange = facts.RemoteChange;
            // Dispatch priority: a directory whose journal changed is scanned; otherwise pinned
            // refreshed content is hydrated; otherwise nothing is dispatched.
            var dispatched = local.IsDirectory
                    && remoteChange.HasFlag(RemoteChangeType.JournalChanged)
                ? new List<OperationInput>(1)
                {
                    ReconcileDirectoryFor(node, local.FileId),
                }
                : refresh.RefreshPinned
                    ? new List<OperationInput>(1)
                    {
                        new ProactiveHydrateInput { FileId = local.FileId },
                    }
                    : new List<OperationInput>();

            // The name on disk is unchanged here, so the mark reuses the current leaf name.
            return Dispatch(
                RefreshPlaceholderActions(
                    local,
                    node,
                    onDiskName: local.Path.Name,
                    refreshPinned: refresh.RefreshPinned,
                    dehydrate: refresh.Dehydrate),
                dispatched,
                remoteChange.HasFlag(RemoteChangeType.JournalChanged)
                    ? "JournalChanged (mount conversion) — UpdatePlaceholder + mark"
                    : refresh.RefreshPinned
                        ? "remote ContentChanged + hydrated + pinned — unpin, dehydrate, re-pin, dispatch Hydrate"
                        : refresh.Dehydrate
                            ? "remote ContentChanged + hydrated — UpdatePlaceholder + dehydrate + mark"
                            : "remote SequenceChanged — UpdatePlaceholder + mark");
        }

        /// <summary>
        /// The placeholder-refresh action sequence after a remote update: pinned content
        /// is unpinned, dehydrated and re-pinned; other content is updated in place.
        /// </summary>
        private static List<InlineAction> RefreshPlaceholderActions(
            LocalFile local,
            Node node,
            string onDiskName,
            bool refreshPinned,
            bool dehydrate)
        {
            // The pinned sequence has four steps and the plain one has two, so the array is sized
            // exactly.
            var actions = new InlineAction[refreshPinned ? 4 : 2];
            if (refreshPinned)
            {
                // The file is unpinned first so the placeholder update can proceed; it is
                // re-pinned afterwards, and ProactiveHydrateInput is dispatched by the callers.
                actions[0] = new SetPinStateAction(local.FileId, FilePinState.Unpinned);
                // The pinned refresh always uses Usn.Zero and sets both sync flags, whatever the
                // local Usn is.
                actions[1] = new UpdatePlaceholderAction(
                    local.FileId,
                    node,
                    Usn: Usn.Zero,
                    SetNotInSync: true,
                    SetInSync: true);
                actions[2] = new SetPinStateAction(local.FileId, FilePinState.Pinned);
                actions[3] = new MarkNodeAction(node, local.FileId, onDiskName);
            }
            else
            {
                // The local Usn is kept, and SetNotInSync follows the dehydrate flag, so only
                // replaceable content changes set it.
                actions[0] = new UpdatePlaceholderAction(
                    local.FileId,
                    node,
                    local.Usn,
                    SetNotInSync: dehydrate,
                    SetInSync: true);
                actions[1] = new MarkNodeAction(node, local.FileId, onDiskName);
            }

            // The array is copied into a List, which Dispatch accepts as a read-only list and the
            // ApplyRemotePath branch concatenates after its rename.
            return new List<InlineAction>(actions);
        }

        // MARK: - Classification helpers

        private static RemoteCategory CategorizeRemoteChange(RemoteChangeType flags)
        {
            // Flags are checked by precedence: Deleted over New over any content, path or journal
            // change. For example, Deleted plus ContentChanged is Deleted, and New plus
            // PathChanged is New; any other flags, or none, are Unchanged.
            if (flags.HasFlag(RemoteChangeType.Deleted))
            {
                return RemoteCategory.Deleted;
            }
            if (flags.HasFlag(RemoteChangeType.New))
            {
                return RemoteCategory.New;
            }
            if (flags.HasFlag(RemoteChangeType.ContentChanged) ||
                flags.HasFlag(RemoteChangeType.PathChanged) ||
                flags.HasFlag(RemoteChangeType.JournalChanged))
            {
                return RemoteCategory.Changed;
            }
            return RemoteCategory.Unchanged;
        }

        /// <summary>
        /// Compares the remote content hash with the local hash of the same type.
        /// </summary>
        private static async ValueTask<bool> ContentHashesMatch(
            HashProbe localProbe,
            Lazy<Task<ContentHash?>> remoteProbe)
        {
            // A missing local probe never matches, so callers treat unknown local content as
            // different.
            if (localProbe is null)
            {
                return false;
            }

            // The remote hash is awaited only after the local probe exists, so a null probe never
            // triggers the remote Lazy.
            var remoteHash = await remoteProbe.Value.ConfigureAwait(false);
            if (remoteHash is null)
            {
                return false;
            }

            // The local hash is taken in the remote hash's algorithm, so the comparison never
            // mixes hash types.
            var localHash = localProbe.Get(remoteHash.HashType);
            return localHash is not null && localHash.Equals(remoteHash);
        }

        /// <summary>
        /// Classifies the content divergence against the marked (last agreed) hash:
        /// no-op, remote wins, local wins, both converged, or conflict.
        /// </summary>
        private static async ValueTask<ContentResolution> ResolveContent(
            HashProbe localHashProbe,
            Lazy<Task<ContentHash?>> remoteHashProbe,
            Lazy<Task<ContentHash?>> markedHashProbe)
        {
            // Both the remote and the marked hash are awaited before any comparison, so both Lazy
            // factories run for every file that reaches here.
            var remoteHash = await remoteHashProbe.Value.ConfigureAwait(false);

            var markedHash = await markedHashProbe.Value.ConfigureAwait(false);
            // The static Equals treats two nulls as equal and a null against a value as different.
            var hasDifferentRemoteContent = !Equals(remoteHash, markedHash);
            // The algorithm follows the marked hash, then the remote hash, and falls back to Md5
            // when both are null.
            var hashType = markedHash?.HashType ?? remoteHash?.HashType ?? HashType.Md5;
            var localHash = localHashProbe?.Get(hashType);
            // A null local hash counts as unchanged locally, so missing local content never
            // produces LocalWins or Conflict.
            var hasDifferentLocalContent =
                localHash is not null && !localHash.Equals(markedHash);

            // Worked cases with marked A: local A and remote B give RemoteWins; local C and remote
            // A give LocalWins; local B and remote B give Converged; local C and remote B give
            // Conflict.
            if (!hasDifferentLocalContent)
            {
                return hasDifferentRemoteContent
                    ? ContentResolution.RemoteWins
                    : ContentResolution.NoOp;
            }

            if (!hasDifferentRemoteContent)
            {
                return ContentResolution.LocalWins;
            }

            return localHash.Equals(remoteHash)
                ? ContentResolution.Converged
                : ContentResolution.Conflict;
        }

        /// <summary>
        /// Compares the item's path with the target path computed from the remote node.
        /// </summary>
        private static PathResolution ResolvePath(
            ReconcileFacts.WithLocal facts, Node node)
        {
            var local = facts.File;
            var targetPath = ComputeTargetPath(facts, node);

            // Equal paths need no action. Otherwise a remote path change means the local side
            // follows with RenameLocal; without one, the local path is the newer one and is
            // pushed.
            if (local.Path == targetPath)
            {
                return PathResolution.NoOp;
            }

            return facts.RemoteChange.HasFlag(RemoteChangeType.PathChanged)
                ? PathResolution.RenameLocal
                : PathResolution.PushPath;
        }

        /// <summary>
        /// Whether a viewer may upload: a tracked viewer whose content did not diverge
        /// restores its in-sync state; any other viewer is blocked.
        /// </summary>
        private static UploadAuthority ResolveUploadAuthority(
            ReconcileFacts.WithLocal facts)
        {
            // Any non-viewer, including facts with no access information, may upload.
            if (facts.Access is not { Permissions: Permissions.Viewer })
            {
                return UploadAuthority.CanUpload;
            }

            // A tracked viewer whose content still matches the remote only regains its in-sync
            // flag. An untracked viewer, or one with diverged content, is blocked.
            return facts.IsTracked && !facts.ViewerContentDiverged
                ? UploadAuthority.RestoreInSync
                : UploadAuthority.Blocked;
        }

        /// <summary>
        /// Resolves where a local file uploads to, plus the move/rename classification.
        /// </summary>
        private static async ValueTask<UploadDestination> ResolveDestination(
            ReconcileFacts.WithLocal facts, Node node)
        {
            var local = facts.File;
            var destination = ResolveUpdateDestination(local, facts.RemoteParentNode);

            // Without a destination nothing can be sent, so HandleUploadExisting defers until the
            // parent is reconciled.
            if (destination is null)
            {
                return DestinationUnresolved.Instance;
            }

            // The move test has two sources. A marked parent differing from the current remote
            // parent, or a missing current parent, counts as a move; so does a parent identity
            // naming a node other than the current remote parent.
            var markedParentDiverged = facts.RemoteMarkedParentNode is not null &&
                (facts.RemoteParentNode is null ||
                    facts.RemoteParentNode.NodeId !=
                        facts.RemoteMarkedParentNode.NodeId);
            var identityParentDiverged = local.ParentIdentity is { } identity &&
                (facts.RemoteParentNode is null ||
                    facts.RemoteParentNode.NodeId != identity.NodeId);
            var isMove = markedParentDiverged || identityParentDiverged;
            // This rename test is ordinal, so a case-only rename counts here, unlike the
            // case-insensitive test in ResolveRemoteUpdate.
            var isRename = LocalName.DivergesFrom(local.Path.Name, node, StringComparison.Ordinal);
            var isMoveOrRename = isMove || isRename;

            // A destination held by an orphan whose local file is missing is cleaned up;
            // one held by any other entry is occupied.
            if (isMoveOrRename && !local.IsDirectory &&
                await facts.DestinationCollision.Value.ConfigureAwait(false) is { } destinationCollision)
            {
                // An orphan whose marked local file is missing can be deleted remotely to free the
                // name; any other holder makes the destination occupied.
                if (destinationCollision.MarkedFileMissing)
                {
                    return new DestinationHeldByOrphan(destinationCollision.Node);
                }
                return DestinationOccupied.Instance;
            }

            // The destination is also free when the entry is neither moved nor renamed, or is a
            // directory; the collision probe is not awaited in those cases.
            return new DestinationFree(destination, isMove, isRename);
        }

        /// <summary>
        /// Whether the file's identity lives in a different journal than the node.
        /// </summary>
        private static NodeBinding ResolveBinding(LocalFile local, Node node) =>
            local.Identity is { } identity && identity.JournalId != node.Reference.JournalId
                ? NodeBinding.CrossJournal
                : NodeBinding.SameJournal;

        /// <summary>
        /// Builds the same UpdateNodeInput fields as the PathPushFree case of HandleRemoteUpdate,
        /// taking the flags and destination from the resolved DestinationFree.
        /// </summary>
        private static UpdateNodeInput PushUpdateNode(
            LocalFile local, Node node, DestinationFree free) =>
            new()
            {
                FileId = local.FileId,
                Node = node,
                IsMove = free.IsMove,
                IsRename = free.IsRename,
                FullPath = local.Path.ToString(),
                FileSystemEntry = local.Entry,
                Usn = local.Usn,
                NodeDestination = free.Destination,
            };

        /// <summary> Resolves an untracked local entry against its matching remote node. </summary>
        private static async ValueTask<UntrackedMatch> ResolveUntrackedMatch(
            ReconcileFacts.WithLocal facts, Node node)
        {
            // Checks run in a fixed order: type mismatch, replacement, live shadow, directory,
            // already bound, then content. An earlier verdict hides later ones, so a replacement
            // is never reported as shadowed.
            var local = facts.File;

            // File/folder type mismatch at the same path.
            if (node.NodeType == NodeType.Directory != local.IsDirectory)
                return facts.IsReplacementFile
                    ? UntrackedMatch.ReplacedStaleRemote
                    : UntrackedMatch.TypeConflict;

            // Replacement: identical bytes adopt the node, changed bytes upload.
            if (facts.IsReplacementFile)
            {
                // Replacement files compare hashes right away: identical bytes adopt the node, and
                // any difference, including an unknown hash, uploads.
                return (await ContentHashesMatch(
                        local.ContentHash,
                        facts.CurrentContentHash).ConfigureAwait(false))
                    ? UntrackedMatch.ReplacementSameContent
                    : UntrackedMatch.ReplacementChangedContent;
            }

            // Another live placeholder with a different file id already holds the node.
            if (facts.Collision is { ColliderIsPlaceholder: true, ColliderIdentityAlive: true } shadow &&
                shadow.ColliderFileId != local.FileId)
            {
                return UntrackedMatch.ShadowedByLivePlaceholder;
            }

            // Directories of matching type are merged without any hash comparison.
            if (local.IsDirectory)
            {
                return UntrackedMatch.DirectoryPair;
            }

            // The node's local info already names this file, so the entry only needs converting,
            // not marking.
            if (local.FileId == node.LocalNodeInfo?.FileId)
            {
                return UntrackedMatch.AlreadyBound;
            }

            // As elsewhere, a missing probe or remote hash counts as differing content and yields
            // ContentConflict.
            return (await ContentHashesMatch(
                    local.ContentHash,
                    facts.CurrentContentHash).ConfigureAwait(false))
                ? UntrackedMatch.SameContent
                : UntrackedMatch.ContentConflict;
        }

        /// <summary>
        /// Resolves the node destination for a tracked path update: the file's own
        /// parent identity first, otherwise the remote parent node.
        /// </summary>
        private static NodeDestination? ResolveUpdateDestination(LocalFile local, Node? remoteParent)
        {
            // The leaf name always comes from the local path, so a rename pushes the name the file
            // has on disk.
            var leafName = local.Path.Name;
            if (local.ParentIdentity is { } identity)
            {
                // Guid.Empty in MountedRootJournalId means no mounted root: the identity's journal
                // and node id are used. Otherwise the mounted root's journal id fills both the
                // journal and the parent id.
                var (journalId, parentDirectoryId) = identity.MountedRootJournalId == Guid.Empty
                    ? (identity.JournalId, identity.NodeId)
                    : (identity.MountedRootJournalId, identity.MountedRootJournalId);
                return new NodeDestination
                {
                    JournalId = journalId,
                    Name = leafName,
                    ParentId = parentDirectoryId,
                };
            }

            if (remoteParent is not null)
            {
                // Same mounted-root rule for the remote parent: without a mounted root, its
                // reference journal and node id are used; with one, the root's journal id fills
                // both fields.
                return remoteParent.MountedRoot is null
                    ? new NodeDestination
                    {
                        JournalId = remoteParent.Reference.JournalId,
                        Name = leafName,
                        ParentId = remoteParent.NodeId,
                    }
                    : new NodeDestination
                    {
                        JournalId = remoteParent.MountedRoot.JournalId,
                        Name = leafName,
                        ParentId = remoteParent.MountedRoot.JournalId,
                    };
            }

            // Callers turn null into DestinationUnresolved or PathPushUnresolved.
            return null;
        }

        private static LocalPath ComputeTargetPath(
            ReconcileFacts.WithLocal facts, Node node)
        {
            // A resolved remote path gives the folder and the name; the name is passed through the
            // replica-naming rule for the node's type.
            if (facts.ResolvedRemotePath is { } resolved)
            {
                return ParentPath(resolved).Combine(
                    LocalName.ForNewReplica(resolved.Name, node.NodeType));
            }

            // Without a resolved remote path, the node's replica name is placed in the local
            // entry's current folder.
            return ParentPath(facts.File.Path).Combine(LocalName.ForNewReplica(node));
        }

        private static LocalPath ConflictPath(LocalPath path)
        {
            // The conflict copy stays in the same folder and only its leaf name changes.
            return ParentPath(path).Combine(ConflictLeaf(path.Name));
        }

        private static string ConflictLeaf(string name)
        {
            // Only the last extension is split off. For example, archive.tar.gz has extension .gz
            // and becomes archive.tar (2).gz before sanitizing; README has none and becomes README
            // (2).
            var ext = Path.GetExtension(name);
            var baseName = ext.Length > 0 ? name[..^ext.Length] : name;
            // The suffix is always (2); this method does not check whether that name is already in
            // use.
            return PathSanitizer.SanitizeFile($"{baseName} (2){ext}");
        }

        /// <summary>
        /// A path's enclosing folder; a path without a parent is its own fallback.
        /// </summary>
        private static LocalPath ParentPath(LocalPath filePath) =>
            filePath.Parent ?? filePath;

        /// <summary>
        /// A fresh reconcile of one local file id, used after strip, rename or convert effects so
        /// that the file is decided again from its new state.
        /// </summary>
        private static ReconcileFromLocalInput ReconcileItemFor(FileId fileId) =>
            new()
            {
                FileId = fileId,
                Reason = "Dispatched reconcile",
            };

        /// <summary>
        /// A directory scan input for the given directory node.
        /// </summary>
        private static DirectoryScanInput ReconcileDirectoryFor(Node node, FileId fileId) =>
            new()
            {
                FileId = fileId,
                DirectoryNode = node,
            };

        /// <summary>
        /// Handles an entry with a corrupt identity: a hydrated entry reverts to
        /// untracked; a dehydrated one unmarks the nodes that point to it and is deleted,
        /// unless the parent's children cannot be read.
        /// </summary>
        public static async ValueTask<Transition> ClassifyCorrupt(CorruptFacts facts)
        {
            // A hydrated entry keeps its bytes by reverting to an untracked file, with no
            // dispatched inputs.
            if (!facts.IsDehydrated)
            {
                return Transition.Working(
                    "corrupt identity, hydrated — revert to untracked",
                    new[] { new RevertPlaceholderAction(facts.FileId) },
                    null);
            }

            // An unreadable parent makes it unknown which nodes point here, so the entry is never
            // deleted on that basis and waits for the parent.
            if (await facts.ResolveParentChildren().ConfigureAwait(false) is not { } children)
            {
                return Transition.Deferred(
                    "corrupt dehydrated — parent unreadable, mark state unknown; never delete on that",
                    Retrigger.ParentReconciled);
            }

            // Every child node whose local info names this file id is unmarked. Zero matches leave
            // only the delete, and all unmarks are listed before it.
            var marked = children
                .Where(node => node.LocalNodeInfo?.FileId == facts.FileId)
                .ToList();
            var actions = marked
                .Select(node => (InlineAction)new UnmarkNodeAction(node))
                .ToList();
            actions.Add(new DeleteLocalAction(facts.FileId));
            return Transition.Gone(
                "corrupt identity, dehydrated — unmark then delete",
                actions);
        }

        /// <summary>
        /// Runs the decision core for one reconciliation and returns its transition.
        ///
        /// Gates, in order, before the local × remote categorization:
        /// 1. <b>root node</b>: the journal root is never reconciled; a displaced root copy strips its identity.
        /// 2. <b>permissions revoked</b>: preserve local work as a conflict copy, delete, or wait for the journal coordinator.
        /// 3. <b>binding</b>: a mark pointing to a different file id.
        /// 4. <b>exclusion</b>: excluded files are parked.
        /// 5. <b>marker cleanup</b>: clear an excluded pin marker once the exclusion is lifted.
        /// 6. <b>fast path</b>: an in-sync entry with no remote change.
        ///
        /// Every exit gets its presentation projected and any local-access correction applied.
        /// </summary>
        public static async ValueTask<Transition> Classify(ReconcileFacts facts)
        {
            // Gate order matters: a root node is never caught by revoked permissions, and a
            // binding mismatch is settled before exclusion. Content runs only when all six gates
            // return null.
            var transition = RootNode(facts)
                ?? ParticipationRevoked(facts)
                ?? Binding(facts)
                ?? ParticipationExcluded(facts)
                ?? PinMarkerCleared(facts)
                ?? FastPath(facts)
                ?? await Content(facts).ConfigureAwait(false);

            // The presentation is replaced by the value projected from the terminal, whatever a
            // gate or handler set, and the local access correction is applied last.
            return WithLocalAccess(facts, transition with {
                Presentation = ProjectPresentation(facts, transition.Terminal),
            });
        }

        /// <summary>
        /// Adds the local access correction, if any: restoring the default access goes
        /// before the other effects, any other access after them.
        /// </summary>
        private static Transition WithLocalAccess(ReconcileFacts facts, Transition transition)
        {
            // Only facts with a local entry and a pending correction get an extra effect; all
            // other transitions pass through unchanged.
            if (facts is not ReconcileFacts.WithLocal local ||
                local.LocalAccessCorrection is not { } access)
            {
                return transition;
            }

            var action = new SetLocalAccessAction(local.File.FileId, local.File.IsDirectory, access);
            // For example, effects [DeleteLocal] with the default access become [SetLocalAccess,
            // DeleteLocal]; with any other access they become [DeleteLocal, SetLocalAccess].
            var effects = access == default
                ? transition.Effects.Prepend<InlineAction>(action).ToArray()
                : transition.Effects.Append<InlineAction>(action).ToArray();
            return transition with { Effects = effects };
        }

        /// <summary>
        /// The journal's root node is never reconciled. A displaced root copy with
        /// content to preserve strips its identity and is reconciled as ordinary content.
        /// </summary>
        private static Transition? RootNode(ReconcileFacts facts)
        {
            // Only an expected root or a displaced root with content to preserve stop here; any
            // other role, or a displaced root with nothing to preserve, continues to the next
            // gate.
            switch (facts.RootNodeRole)
            {
                case RootNodeRole.Expected:
                    return Transition.NoOp(
                        "G0: root journal node where startup keeps it — never reconciled");
                case RootNodeRole.Displaced when facts is ReconcileFacts.WithLocal local && StripsIdentity(local):
                    return Transition.Working(
                        "G0: displaced root copy — strip the root identity, then reconcile as ordinary content",
                        new[] { new StripIdentityAction(local.File.FileId) },
                        new[] { ReconcileItemFor(local.File.FileId) });
                default:
                    return null;
            }
        }

        private static Transition? ParticipationRevoked(ReconcileFacts facts)
        {
            // This gate applies only when permissions were revoked; otherwise it passes to the
            // binding gate.
            if (!facts.PermissionsRevoked)
            {
                return null;
            }

            // With nothing local to act on, the journal coordinator is left to handle the access
            // change.
            if (facts is not ReconcileFacts.WithLocal local)
            {
                return Transition.Deferred(
                    "G1: permissions revoked, triggering journal coordinator",
                    Retrigger.JournalAccessChange);
            }

            var file = local.File;
            if (file is not null)
            {
                // A changed file placeholder with local work is preserved as a conflict copy.
                if (file.IsPlaceholder && !file.IsDirectory && !file.InSync && file.HasContentToPreserve)
                {
                    return Transition.Working(
                        "G1: permissions revoked + NotInSync — preserve as conflict copy",
                        new InlineAction[]
                        {
                            new StripIdentityAction(file.FileId),
                            new RenameToConflictAction(file.FileId, file.Path),
                        },
                        null);
                }

                // Any other file placeholder is deleted.
                if (file.IsPlaceholder && !file.IsDirectory)
                {
                    return Transition.Gone(
                        "G1: permissions revoked + file placeholder with nothing to preserve — delete local",
                        new InlineAction[] { new DeleteLocalAction(file.FileId) });
                }
            }

            // Directories and non-placeholders wait for the journal coordinator.
            return Transition.Deferred(
                "G1: permissions revoked, triggering journal coordinator",
                Retrigger.JournalAccessChange);
        }

        /// <summary>
        /// Binding guard before content/path computation: the mark points to a
        /// different file id. A different live marked file is a stale duplicate;
        /// otherwise the operation is stale and nothing is done.
        /// </summary>
        private static Transition? Binding(ReconcileFacts facts)
        {
            // Only a local entry whose mark names a different file id is handled here; anything
            // else passes to the exclusion gate.
            if (facts is not ReconcileFacts.WithLocal local || !local.FileIdMismatch)
            {
                return null;
            }

            if (facts.HasDifferentLiveMarkedFile)
            {
                return HandleStaleDuplicate(local);
            }

            // With no other live marked file, this reconcile is treated as stale and nothing
            // retriggers it.
            return Transition.Deferred(
                "G3: mark points to different FileId, stale operation",
                Retrigger.Nothing);
        }

        private static Transition? ParticipationExcluded(ReconcileFacts facts)
        {
            var reason = facts.ExclusionReason;
            // ExclusionReason.None lets the item pass to the pin marker gate.
            if (reason == ExclusionReason.None)
            {
                return null;
            }

            var actions = new List<InlineAction>();
            var presentation = Presentation.None;
            if (facts is ReconcileFacts.WithLocal local)
            {
                var file = local.File;
                // A loud exclusion of a placeholder with identity and content to preserve becomes
                // an ordinary local file, without parking.
                if (facts.IsLoudExclusion && StripsIdentity(local))
                {
                    // Strip the identity and reconcile as an ordinary local entry.
                    return Transition.Working(
                        $"G4: loud exclusion ({reason}) — strip the identity, then it is an ordinary local file",
                        new[] { new StripIdentityAction(file.FileId) },
                        new[] { ReconcileItemFor(file.FileId) });
                }

                // Non-placeholders are converted to excluded placeholders, and an existing
                // excluded pin marker is cleared, since a loud exclusion shows a badge instead.
                if (facts.IsLoudExclusion)
                {
                    // Loud exclusion: convert to an excluded placeholder, clear any
                    // excluded pin marker, and badge it.
                    if (!file.IsPlaceholder)
                    {
                        actions.Add(new ConvertToExcludedPlaceholderAction(file.FileId));
                    }

                    if (file.IsPinStateExcluded)
                    {
                        actions.Add(new ClearExcludedPinStateAction(file.FileId));
                    }
                    presentation = Presentation.Badge;
                }
                else
                {
                    // Quiet exclusion: set the excluded pin marker.
                    actions.Add(new SetExcludedPinStateAction(file.FileId));
                    presentation = Presentation.Pin;
                }
            }

            // Facts without a local entry park with no actions. Classify replaces the presentation
            // passed here with its own projection.
            return Transition.Parked(
                $"G4: file is excluded from sync ({reason})",
                presentation,
                actions);
        }

        /// <summary>
        /// Whether the local entry is a placeholder with an identity and content to
        /// preserve, so its identity is stripped rather than the entry disposed.
        /// </summary>
        private static bool StripsIdentity(ReconcileFacts.WithLocal facts)
        {
            // All three must hold: a placeholder, an identity, and content to preserve. Without
            // them the callers continue to their other branches.
            var file = facts.File;
            return file is { IsPlaceholder: true, Identity: not null } && file.HasContentToPreserve;
        }

        private static Transition? PinMarkerCleared(ReconcileFacts facts)
        {
            if (facts is ReconcileFacts.WithLocal local)
            {
                var file = local.File;
                // The marker is cleared only on an entry that is no longer excluded and is within
                // the 10 GiB limit; larger files keep it.
                if (file is not null &&
                    file.IsPinStateExcluded &&
                    !facts.IsExcluded &&
                    file.Size <= PinMarkerClearSizeLimit)
                {
                    return Transition.Working(
                        "exclusion lifted — clear excluded pin, re-reconcile",
                        new[] { new ClearExcludedPinStateAction(file.FileId) },
                        new[] { ReconcileItemFor(file.FileId) });
                }
            }

            return null;
        }

        private static Transition? FastPath(ReconcileFacts facts)
        {
            // All four conditions must hold: a local in-sync entry, an in-sync local change, and
            // no remote change flags at all.
            if (facts is ReconcileFacts.WithLocal local &&
                local.File is { InSync: true } file &&
                facts.LocalChange == LocalChangeType.InSync &&
                facts.RemoteChange == RemoteChangeType.None)
            {
                var node = facts.RemoteCurrentNode;
                // The path must also equal the computed target. A pending rename or a missing node
                // falls through to Content instead.
                if (node is not null && file.Path == ComputeTargetPath(local, node))
                {
                    if (!file.IsDirectory)
                    {
                        return Transition.Synced("G5: fast path, file is InSync with no remote changes");
                    }

                    // An in-sync directory is never reported synced here; its children are scanned
                    // instead.
                    return Transition.Working(
                        "G5: fast path, directory — dispatch ReconcileDirectory",
                        null,
                        new[] { ReconcileDirectoryFor(node, file.FileId) });
                }
            }

            return null;
        }

        private static Presentation ProjectPresentation(ReconcileFacts facts, Terminal terminal)
        {
            // Only a ParkedExcluded terminal gets a presentation, badge for a loud exclusion and
            // pin for a quiet one; every other terminal shows none.
            return terminal == Terminal.ParkedExcluded
                ? facts.IsLoudExclusion ? Presentation.Badge : Presentation.Pin
                : Presentation.None;
        }
    }
}
