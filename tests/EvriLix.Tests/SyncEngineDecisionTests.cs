using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Core;
using EvriLix.SyncEngine.Core.Decision;
using EvriLix.SyncEngine.Core.Operations;
using EvriLix.SyncEngine.Operations.Local;
using EvriLix.SyncEngine.Operations.Remote;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using IRalveRiaJournalNodeOperations = EvriLix.Shared.Contracts.IRalveRiaJournalNodeOperations;

namespace EvriLix.Tests;

/// <summary>
/// 018: a reconcile from a remote node decides on its snapshot (local × remote change) and runs
/// the decision's inline actions and dispatches through the engine's services.
/// </summary>
public class SyncEngineDecisionTests
{
    /// <summary>
    /// Records the calls on a service interface; a Task answers at once, Task&lt;bool&gt; with true.
    /// </summary>
    public class Recorder : DispatchProxy
    {
        public readonly List<(string Name, object[] Args)> Calls = new();

        public static T For<T>(List<(string, object[])> calls) where T : class
        {
            var proxy = Create<T, Recorder>();
            ((Recorder)(object)proxy).Calls.Clear();
            ((Recorder)(object)proxy).Shared = calls;
            return proxy;
        }

        private List<(string, object[])> Shared;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            Shared.Add((method.Name, args));
            var type = method.ReturnType;
            if (type == typeof(Task)) return Task.CompletedTask;
            if (type == typeof(Task<bool>)) return Task.FromResult(true);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var result = type.GetGenericArguments()[0];
                return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(result)
                    .Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
            }
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }

    private sealed class Builder(SnapshotResult result) : ISnapshotBuilder
    {
        public Task<SnapshotResult> BuildFromLocalAsync(JournalChange change, CancellationToken ct) => Task.FromResult(result);
        public Task<SnapshotResult> BuildFromRemoteAsync(Node node, CancellationToken ct) => Task.FromResult(result);
        public Task<IReadOnlyList<Node>> ResolveMarkedNodesAsync(FileId fileId, FileId parentFileId) => Task.FromResult<IReadOnlyList<Node>>([]);
    }

    private static readonly Guid Journal = Guid.NewGuid();
    private static readonly FileId LocalId = new(5);
    private static readonly byte[] Agreed = [1], LocalEdit = [2], RemoteEdit = [3];

    private static ContentHash Hash(byte[] content) => content is null ? null : new ContentHash { HashType = HashType.Sha1, Value = content };

    private static Node RemoteNode(string name = "report.txt") => new()
    {
        Reference = new NodeReference(Journal, 1), NodeId = Guid.NewGuid(), Name = name, Size = 1, HasThumbnail = false,
        NodeType = NodeType.File, ModTime = DateTimeOffset.UnixEpoch, LocalNodeInfo = new LocalNodeInfo { FileId = LocalId },
    };

    private static LocalFile Local(bool inSync, byte[] content, bool tracked = true) => new()
    {
        FileId = LocalId, Path = @"C:\locker\report.txt", IsPlaceholder = true, InSync = inSync, HasHardLinks = false, Usn = new Usn(9),
        Entry = new FileSystemEntry { Name = "report.txt", Attributes = FileAttributesEx.Archive, Length = 1, FileId = LocalId, ReparsePointTag = 0 },
        Identity = tracked ? new FileIdentityV4 { NodeId = Guid.NewGuid(), JournalId = Journal } : null,
        ParentIdentity = new FileIdentityV4 { NodeId = Guid.NewGuid(), JournalId = Journal },
        ContentHash = new HashProbe(_ => Hash(content)),
    };

    private static ReconciliationSnapshot Snapshot(LocalFile local, Node node, RemoteChangeType change, byte[] remote, byte[] marked,
        Permissions permissions = Permissions.Editor) => new()
    {
        Local = local,
        Remote = new RemoteFacts
        {
            CurrentNode = node, MarkedNode = node, Ancestors = [], MarkedAncestors = [],
            CurrentContentHash = new(() => Task.FromResult(Hash(remote))), MarkedContentHash = new(() => Task.FromResult(Hash(marked))),
        },
        Permissions = permissions, RemoteChangeType = change, Collision = null, IsInSyncRoot = false, IsInSharedRootJournal = false,
        HasDifferentLiveMarkedFile = new(false), DestinationCollision = new(() => Task.FromResult<DestinationCollisionInfo>(null)),
        ResolvedRemotePath = @"C:\locker\report.txt", SharedRootJournalIdHint = null,
    };

    /// <summary>Runs a reconcile from the node over the snapshot; returns the result, the service calls and the dispatched inputs.</summary>
    private static async Task<(OperationResult Result, List<string> Calls, List<OperationInput> Dispatched)> Reconcile(ReconciliationSnapshot snapshot)
    {
        var calls = new List<(string Name, object[] Args)>();
        var operation = new ReconcileFromRemoteOperation(
            Recorder.For<IFileOperationWrapper>(calls), Recorder.For<IOperationRequestor>(calls), Recorder.For<IPlaceholderService>(calls),
            Recorder.For<IFileOperationService>(calls), Recorder.For<IRalveRiaJournalNodeOperations>(calls), new Builder(new SnapshotResult.Ready(snapshot)),
            new NullSyncBarrier(), Recorder.For<IDebugDelayService>(calls), NullLogger<ReconcileFromRemoteOperation>.Instance)
        {
            Input = new ReconcileFromRemoteInput { Node = snapshot.Remote.CurrentNode ?? RemoteNode(), Recurse = false },
        };
        var result = await operation.Start(CancellationToken.None);
        return (result,
            calls.Where(c => c.Name is not "DelayAsync" and not "RequestSpecificOperation").Select(c => c.Name).ToList(),
            calls.Where(c => c.Name == "RequestSpecificOperation").Select(c => (OperationInput)c.Args[0]).ToList());
    }

    [Fact]
    public async Task BothSidesChanged_DifferentContent_MovesLocalAsideAndCreatesThePlaceholder()
    {
        var (result, calls, dispatched) = await Reconcile(Snapshot(Local(false, LocalEdit), RemoteNode(), RemoteChangeType.ContentChanged, RemoteEdit, Agreed));

        Assert.Equal(OperationOutcome.Success, result.Outcome);
        Assert.Equal(new[] { "StripIdentityAsync", "GetDeconflictingPath", "RenameAsync", "CreateAsync", "GetFileId", "MarkNode" }, calls);
        Assert.Empty(dispatched);
    }

    [Fact]
    public async Task BothSidesChanged_SameEdit_MarksInSyncWithoutConflict()
    {
        var (result, calls, _) = await Reconcile(Snapshot(Local(false, RemoteEdit), RemoteNode(), RemoteChangeType.ContentChanged, RemoteEdit, Agreed));

        Assert.Equal(OperationOutcome.Success, result.Outcome);
        Assert.Equal(new[] { "UpdateAsync", "MarkNode" }, calls);
    }

    [Fact]
    public async Task RemoteDeleted_DeletesAnUnchangedFile_AndKeepsLocalWorkForUpload()
    {
        var (_, unchangedCalls, _) = await Reconcile(Snapshot(Local(true, Agreed), RemoteNode(), RemoteChangeType.Deleted, null, Agreed));
        Assert.Equal(new[] { "DeleteAsync" }, unchangedCalls);

        var (_, changedCalls, dispatched) = await Reconcile(Snapshot(Local(false, LocalEdit), RemoteNode(), RemoteChangeType.Deleted, null, Agreed));
        Assert.Equal(new[] { "StripIdentityAsync" }, changedCalls);
        Assert.Equal(LocalId, Assert.IsType<ReconcileFromLocalInput>(Assert.Single(dispatched)).FileId);
    }

    [Fact]
    public async Task LocalDeleted_DeletesTheRemoteNode_ButRestoresItInAReadOnlyJournal()
    {
        var node = RemoteNode();
        var (result, calls, dispatched) = await Reconcile(Snapshot(null, node, RemoteChangeType.None, Agreed, Agreed) with { ResolvedRemotePath = @"C:\locker\report.txt" });
        Assert.Equal(OperationOutcome.Success, result.Outcome);
        Assert.Empty(calls);
        Assert.Equal(node.NodeId, Assert.IsType<DeleteNodeInput>(Assert.Single(dispatched)).NodeId);

        var (_, readOnlyCalls, readOnlyDispatched) = await Reconcile(Snapshot(null, node, RemoteChangeType.None, Agreed, Agreed, Permissions.Viewer));
        Assert.Contains("CreateAsync", readOnlyCalls);
        Assert.Empty(readOnlyDispatched);
    }

    [Fact]
    public async Task LocalChanged_RemoteUnchanged_UploadsTrackedFileAndAddsUntrackedOne()
    {
        var (_, _, dispatched) = await Reconcile(Snapshot(Local(false, LocalEdit), RemoteNode(), RemoteChangeType.None, Agreed, Agreed));
        var update = Assert.IsType<UpdateNodeInput>(Assert.Single(dispatched));
        Assert.False(update.IsMove || update.IsRename);

        var (_, _, added) = await Reconcile(Snapshot(Local(false, LocalEdit, tracked: false), null, RemoteChangeType.None, null, null) with
        {
            Remote = new RemoteFacts { CurrentNode = null, MarkedNode = null, Ancestors = [], MarkedAncestors = [], CurrentContentHash = new(() => Task.FromResult<ContentHash>(null)), MarkedContentHash = new(() => Task.FromResult<ContentHash>(null)) },
        });
        Assert.Equal("report.txt", Assert.IsType<AddNodeInput>(Assert.Single(added)).NodeDestination.Name);
    }

    [Fact]
    public async Task InSyncWithNoRemoteChange_IsANoOp_AndAnUnreadableRemoteHashRetries()
    {
        var (result, calls, dispatched) = await Reconcile(Snapshot(Local(true, Agreed), RemoteNode(), RemoteChangeType.None, Agreed, Agreed));
        Assert.Equal(OperationOutcome.NoOp, result.Outcome);
        Assert.Empty(calls);
        Assert.Empty(dispatched);

        var locked = Snapshot(Local(false, LocalEdit), RemoteNode(), RemoteChangeType.ContentChanged, RemoteEdit, Agreed);
        locked = locked with { Remote = locked.Remote with { CurrentContentHash = new(() => Task.FromException<ContentHash>(new IOException("sharing violation"))) } };
        Assert.Equal(OperationOutcome.RetryLater, (await Reconcile(locked)).Result.Outcome);
    }
}
