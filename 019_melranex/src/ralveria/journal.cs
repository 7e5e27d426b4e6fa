using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace ralveria
{
/// <summary>
/// A journal member with their identity, permissions and kind of access.
/// </summary>
[Serializable]
public class User
{
    private Uuid _identityId;
    private Permissions _permissions;
    private AccessType _accessType;
    public Uuid IdentityId
    {
        get
        {
            return this._identityId;
        }
    }
    public Permissions Permissions
    {
        get
        {
            return this._permissions;
        }
    }
    public AccessType AccessType
    {
        get
        {
            return this._accessType;
        }
    }
    public User(Uuid identityId, Permissions permissions, AccessType accessType)
    {
        this._identityId = identityId;
        this._permissions = permissions;
        this._accessType = accessType;
    }
    public override string ToString()
    {
        AccessType accessType = this._accessType;
        Permissions permissions = this._permissions;
        Uuid identityId = this._identityId;
        string result = string.Format("User {{IdentityId{0}, Permissions{1}, AccessType{2}}}", identityId, permissions, accessType);
        GC.KeepAlive(this);
        return result;
    }
}
/// <summary>
/// Managed view of a native journal; it can only be created from a native pointer.
/// </summary>
public abstract class Journal
{
    // The journal's operations, each a call into the native core.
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
    internal static unsafe Journal FromCppOpt(StdLib.CppJournal* cpp)
    {
        uint num;
        // A zero first word means there is no journal, which gives null.
        if (*(long*)cpp != 0L)
        {
            num = 1U;
        }
        else
        {
            num = 0U;
        }
        // An empty holder returns null, not a proxy.
        return (byte)num != 0 ? Module1.vxo(cpp) : null;
    }
    internal static unsafe Journal FromCpp(StdLib.CppJournal* cpp)
    {
        return Journal.FromCppOpt(cpp);
    }
}
}
/// <summary>
/// Owns one native journal object and frees it through wfj and delete.
/// </summary>
internal class JournalObjectHandle : IDisposable
{
    private unsafe Djinni.pi.NativeJournal* _ptr;
    public unsafe JournalObjectHandle(Djinni.pi.NativeJournal* ptr)
    {
        this._ptr = ptr;
    }
    private unsafe void DestroyNative()
    {
        Djinni.pi.NativeJournal* ptr = this._ptr;
        if (ptr != null)
        {
            Module1.wfj(ptr);
            // Delete must follow wfj, and the 32-byte size must match the native allocation.
            Module1.delete((void*)ptr, 32UL);
        }
        // Clearing the pointer makes a second explicit dispose do nothing.
        this._ptr = null;
    }
    private unsafe void FinalizeNative()
    {
        Djinni.pi.NativeJournal* ptr = this._ptr;
        if (ptr != null)
        {
            Module1.wfj(ptr);
            Module1.delete((void*)ptr, 32UL);
        }
        // Keeps the handle reachable until the native journal is freed.
        GC.KeepAlive(this);
    }
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            this.DestroyNative();
            return;
        }
        this.FinalizeNative();
    }
    public void Dispose()
    {
        this.Dispose(true);
        // Stops the finalizer from freeing the journal a second time after an explicit dispose.
        GC.SuppressFinalize(this);
        GC.KeepAlive(this);
    }
}
namespace ralveria
{
internal partial class JournalCppProxy : Journal, IDisposable
{
    /// <summary>
    /// The proxy owns this handle and releases it when explicitly disposed.
    /// </summary>
    private readonly JournalObjectHandle _cppRefHandle;
    public void NoOp()
    {
    }
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            // Only explicit disposal frees the native journal from here.
            this._cppRefHandle.Dispose();
        }
    }
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
        GC.KeepAlive(this);
    }
}
}
