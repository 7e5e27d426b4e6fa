// Stand-in for the native core (ralveria): the journal's static operations, which the bindings hand to the core;
// the core is not in this repository, so each ends at once through NativeCore (Module1.cs beside this file) with an
// unavailable transaction or a failed result. The rest of Journal is in 019_melranex/src/ralveria/journal.cs.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ralveria
{
public abstract partial class Journal
{
    public static NodeTransaction AddNode(NodeDestination destination, FileContent content) => new NativeCore.UnavailableNodeTransaction();
    public static NodeTransaction UpdateNode(NodeReference reference, NodeDestination destination, FileContent content) => new NativeCore.UnavailableNodeTransaction();
    public static Transaction DeleteNode(NodeReference reference, DeletionType deletionType) => new NativeCore.UnavailableTransaction();
    public static Transaction RestoreNode(NodeReference reference, ConflictResolutionStrategy resolutionStrategy) => new NativeCore.UnavailableTransaction();
    public static Task<Result<List<SoftDeletedNode>>> ListSoftDeletedNodes() => NativeCore.FailAsync<List<SoftDeletedNode>>();
    public static Task<Result<long>> SoftDeletedNodesStorageSize() => NativeCore.FailAsync<long>();
    public static Transaction DownloadContent(NodeReference reference, DataWriter writer) => new NativeCore.UnavailableTransaction();
    public static ThumbnailsTransaction DownloadThumbnails(List<NodeReference> references) => new NativeCore.UnavailableThumbnailsTransaction();
    public static Task<Result<List<SlimNode>>> ListNodes(Uuid journalId, Uuid parentId) => NativeCore.FailAsync<List<SlimNode>>();
    public static Task<Result<Node>> FindNode(Uuid journalId, Uuid nodeId) => NativeCore.FailAsync<Node>();
    public static Task<Result<List<SlimNode>>> FindNodesByName(Uuid journalId, string name, Uuid parentId) => NativeCore.FailAsync<List<SlimNode>>();
    public static TracedNodeTransaction TraceNode(Uuid journalId, Uuid nodeId) => new NativeCore.UnavailableTracedNodeTransaction();
    public static Task<Result<List<Node>>> GetNodeAncestors(Uuid journalId, Uuid nodeId) => NativeCore.FailAsync<List<Node>>();
    public static Transaction ForceRefreshLocalState() => new NativeCore.UnavailableTransaction();
    public static Task<Result<object>> MarkNode(NodeReference reference, byte[] localNodeInfo, string localName) => NativeCore.FailAsync<object>();
    public static Task<Result<object>> MarkMountedNode(NodeReference mount, NodeReference mountedRoot, byte[] localNodeInfo, string localName) => NativeCore.FailAsync<object>();
    public static Task<Result<object>> UnmarkNode(NodeReference reference) => NativeCore.FailAsync<object>();
    public static Task<Result<Node>> FindMarkedNode(Uuid journalId, Uuid nodeId) => NativeCore.FailAsync<Node>();
    public static Task<Result<List<Node>>> GetNodeMarkedAncestors(Uuid journalId, Uuid nodeId) => NativeCore.FailAsync<List<Node>>();
    public static Task<Result<ContentHash>> GetContentHash(NodeReference reference) => NativeCore.FailAsync<ContentHash>();
    public static Task<Result<object>> ResetLocalMarks() => NativeCore.FailAsync<object>();
    public static NodeTransaction RecoverHardDeletedNodes() => new NativeCore.UnavailableNodeTransaction();
    public static NodeTransaction RecoverPreviousVersions(NodeReference reference) => new NativeCore.UnavailableNodeTransaction();
    public static Task<Result<List<Invitation>>> ListPendingInvitations() => NativeCore.FailAsync<List<Invitation>>();
    public static Task<Result<List<User>>> ListUsers(Uuid journalId) => NativeCore.FailAsync<List<User>>();
    public static Transaction AcceptInvitation(Uuid invitationId) => new NativeCore.UnavailableTransaction();
    public static Transaction DeclineInvitation(Uuid invitationId) => new NativeCore.UnavailableTransaction();
    public static Transaction ChangeAccess(NodeReference mount, NodeReference mountedRoot, Uuid identityId, Permissions permissions) => new NativeCore.UnavailableTransaction();
    public static NodeTransaction TransformIntoMount(NodeReference reference) => new NativeCore.UnavailableNodeTransaction();
    public static NodeTransaction UpdateMountedNode(NodeReference mount, NodeReference mountedRoot, NodeDestination destination, FileContent content) => new NativeCore.UnavailableNodeTransaction();
}
}
