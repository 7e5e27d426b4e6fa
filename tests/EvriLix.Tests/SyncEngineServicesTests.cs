using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using EvriLix.CloudFilter.Services;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.SyncEngine;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Core.Decision;
using EvriLix.SyncEngine.Core.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using R3;
using Xunit;
using Recorder = EvriLix.Tests.SyncEngineDecisionTests.Recorder;

namespace EvriLix.Tests;

/// <summary>
/// 018: the snapshot builder and placeholder healer that the reconcile and hydrate operations take
/// from SyncEngineModule; 030: the journal's dehydration guard.
/// </summary>
public class SyncEngineServicesTests
{
    /// <summary>Answers the journal's raw calls from the set trace and ancestors; anything else as the Recorder does.</summary>
    public class Journal : DispatchProxy
    {
        public TracedNode Traced;
        public Node[] Ancestors;

        protected override object Invoke(MethodInfo method, object[] args) => method.Name switch
        {
            "TraceNodeRaw" => new RalveRiaOperation<TracedNode>
            {
                Operation = () => Traced is null ? throw new TimeoutException() : Task.FromResult(Traced),
                Progress = Observable.Empty<double>(),
            },
            "GetNodeAncestorsRaw" => Task.FromResult(Ancestors),
            _ => typeof(Recorder).GetMethod("Invoke", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(Recorder.For<IRalveRiaJournalNodeOperations>([]), [method, args]),
        };
    }

    /// <summary>Resolves every ancestor chain to one path.</summary>
    public class Paths : DispatchProxy
    {
        protected override object Invoke(MethodInfo method, object[] args) =>
            method.Name == "FromAncestors" ? @"C:\locker\docs\a.txt" : null;
    }

    private static readonly Guid JournalId = Guid.NewGuid();

    private static Node Node(string name, long sequence, long size, FileId? markedTo = null) => new()
    {
        Reference = new NodeReference(JournalId, sequence), NodeId = Guid.NewGuid(), Name = name, Size = size, HasThumbnail = false,
        NodeType = NodeType.File, ModTime = DateTimeOffset.UnixEpoch,
        LocalNodeInfo = markedTo is { } fileId ? new LocalNodeInfo { FileId = fileId } : null,
    };

    private static Journal NewJournal() => (Journal)(object)DispatchProxy.Create<IRalveRiaJournalNodeOperations, Journal>();

    [Fact]
    public async Task SnapshotBuilder_FromSyncEngineModule_BuildsARemoteOnlySnapshotOfANewNode_AtItsAncestorsPath()
    {
        var journal = NewJournal();
        var node = Node("a.txt", 3, 10);
        journal.Ancestors = [Node("docs", 1, 0), node];
        var calls = new List<(string, object[])>();
        var builder = new ContainerBuilder();
        builder.RegisterModule<SyncEngineModule>();
        builder.RegisterGeneric(typeof(NullLogger<>)).As(typeof(ILogger<>));
        builder.RegisterInstance((IRalveRiaJournalNodeOperations)(object)journal);
        builder.RegisterInstance(DispatchProxy.Create<EvriLix.Shared.Contracts.CloudFilter.ISyncRootPathProvider, Paths>());
        foreach (var type in new[]
                 {
                     typeof(ICloudFilterApiV4), typeof(EvriLix.Shared.Contracts.Wrappers.IO.IFileOperationWrapper),
                     typeof(EvriLix.Shared.Contracts.V4.IJournalPermissionCache), typeof(EvriLix.Shared.Contracts.V4.IRalveRiaJournalInfo),
                 })
        {
            builder.RegisterInstance(typeof(Recorder).GetMethod(nameof(Recorder.For))!.MakeGenericMethod(type).Invoke(null, [calls])).As(type);
        }

        using var container = builder.Build();

        var result = await container.Resolve<ISnapshotBuilder>().BuildFromRemoteAsync(node, CancellationToken.None);

        var snapshot = Assert.IsType<SnapshotResult.Ready>(result).Snapshot;
        Assert.Null(snapshot.Local);
        Assert.Same(node, snapshot.Remote.CurrentNode);
        Assert.Equal(RemoteChangeType.New, snapshot.RemoteChangeType);
        Assert.Equal(@"C:\locker\docs\a.txt", snapshot.ResolvedRemotePath);
        Assert.Null(snapshot.Collision);
    }

    [Fact]
    public async Task PlaceholderHealer_Diagnose_ReconcilesAForeignMarkOrAStaleSequence_RecreatesASizeMismatch_AndLeavesAMatch()
    {
        var fileId = new FileId(9);
        var journal = NewJournal();
        var calls = new List<(string, object[])>();
        var healer = new PlaceholderHealer((IRalveRiaJournalNodeOperations)(object)journal, Recorder.For<ISyncRootPathProvider>(calls),
            Recorder.For<IFileOperationWrapper>(calls), Recorder.For<ICloudFilterApiV4>(calls), new Lazy<IOperationRequestor>(() => null),
            Recorder.For<IExceptionHandler<PlaceholderHealer>>(calls), Recorder.For<IPathHashConverter>(calls), NullLogger<PlaceholderHealer>.Instance);
        var identity = new FileIdentityV4 { JournalId = JournalId, NodeId = Guid.NewGuid(), Sequence = 4 };

        async Task<HealAction> Diagnose(Node node, long localSize, TraceResolution resolution = TraceResolution.InPlace)
        {
            journal.Traced = new TracedNode(node, resolution);
            return (await healer.DiagnoseAsync(fileId, identity, localSize, CancellationToken.None)).Action;
        }

        Assert.Equal(HealAction.Reconcile, await Diagnose(Node("a.txt", 4, 10, new FileId(8)), 10));
        Assert.Equal(HealAction.Reconcile, await Diagnose(Node("a.txt", 5, 10, fileId), 7));
        Assert.Equal(HealAction.Recreate, await Diagnose(Node("a.txt", 4, 10, fileId), 7));
        Assert.Equal(HealAction.None, await Diagnose(Node("a.txt", 4, 10, fileId), 10));
        Assert.Equal(HealAction.None, await Diagnose(Node("a.txt", 4, 10, fileId), 7, TraceResolution.HardDeleted));
    }

    [Fact]
    public async Task RalveRiaDehydrationGuard_AllowsATracedNode_AndRefusesWhenTheTraceFails()
    {
        var journal = DispatchProxy.Create<EvriLix.Shared.Contracts.V4.IRalveRiaJournalNodeOperations, Journal>();
        var guard = new RalveRiaDehydrationGuard(journal, NullLogger<RalveRiaDehydrationGuard>.Instance);

        ((Journal)(object)journal).Traced = new TracedNode(Node("a.txt", 1, 1), TraceResolution.InPlace);
        Assert.True(await guard.CanDehydrate(Guid.NewGuid(), JournalId));

        ((Journal)(object)journal).Traced = null;
        Assert.False(await guard.CanDehydrate(Guid.NewGuid(), JournalId));
    }

    /// <summary>A read-only file whose USN moved on since the caller read it: the content was edited meanwhile.</summary>
    public class ReadOnlyEditedFile : DispatchProxy
    {
        public static CfUpdateFlags? Flags;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name == "UpdatePlaceholder")
                Flags = ((PlaceholderUpdateData<FileIdentityV4>)args[1]).UpdateFlags;

            return method.Name switch
            {
                "OpenHandle" => new Microsoft.Win32.SafeHandles.SafeFileHandle(IntPtr.Zero, false),
                "GetAttributes" => FileAttributesEx.ReadOnly,
                "GetUsn" => new UsnRecord { Usn = 20, Reason = 0, FileId = default, ParentFileId = default },
                "GetFilePathByHandle" => LocalPath.Parse(@"C:\locker\a.txt"),
                _ => null,
            };
        }
    }

    [Fact]
    public async Task PlaceholderService_DehydratingUpdate_KeepsAReadOnlyFileEditedSinceItsUsnWasRead()
    {
        T Fake<T>() => DispatchProxy.Create<T, ReadOnlyEditedFile>();
        var service = new PlaceholderService(Fake<ICloudFilterApiV4>(), Fake<ISyncRootPathProvider>(), Fake<IFileOperationWrapper>(),
            Fake<IPathHashConverter>(), NullLogger<PlaceholderService>.Instance);
        var identity = new FileIdentityV4 { JournalId = JournalId, NodeId = Guid.NewGuid(), Sequence = 4 };

        var markedInSync = await service.UpdateAsync(new FileId(9), Node("a.txt", 4, 10), identity, CancellationToken.None,
            expectedUsn: new Usn(10), dehydrate: true);

        Assert.False(markedInSync);
        Assert.Equal(CfUpdateFlags.None, ReadOnlyEditedFile.Flags);
    }
}
