using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.SyncEngine;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Core.Operations;
using EvriLix.SyncEngine.Operations;
using EvriLix.SyncEngine.Operations.Local;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using Recorder = EvriLix.Tests.SyncEngineDecisionTests.Recorder;

namespace EvriLix.Tests;

/// <summary>
/// 018: the operation factory that the orchestrator creates every operation through, and the bulk
/// placeholder creation of a scanned folder's new nodes.
/// </summary>
public class SyncEngineScanTests
{
    /// <summary>Answers CreatePlaceholdersV4 with a created placeholder for each node, and records the calls.</summary>
    public class CloudFilter : DispatchProxy
    {
        public readonly List<Node[]> Created = new();

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var nodes = (Node[])args[0];
            Created.Add(nodes);
            return nodes.Select(n => new PlaceholderCreationResultV4 { Node = n, Usn = new Usn(1) }).ToArray();
        }
    }

    private sealed class NoCreations : IJournalFileIdLookup
    {
        public IEnumerable<(Usn usn, FileId fileId)> GetCreatedFileIds(Usn fromUsn, FileId parentFileId) => [];
    }

    private sealed record UnlistedInput : OperationInput;

    private static readonly Guid Journal = Guid.NewGuid();

    private static Node Node(string name, NodeType type) => new()
    {
        Reference = new NodeReference(Journal, 1), NodeId = Guid.NewGuid(), Name = name, Size = 1, HasThumbnail = false,
        NodeType = type, ModTime = DateTimeOffset.UnixEpoch, LocalNodeInfo = null,
    };

    private static object Fake(Type service, List<(string, object[])> calls) =>
        typeof(Recorder).GetMethod(nameof(Recorder.For))!.MakeGenericMethod(service).Invoke(null, [calls]);

    [Fact]
    public void OperationFactory_ResolvesTheInputsOperationWithTheInput_AndRefusesAnInputItDoesNotList()
    {
        var calls = new List<(string, object[])>();
        var builder = new ContainerBuilder();
        builder.RegisterModule<SyncEngineModule>();
        builder.RegisterGeneric(typeof(NullLogger<>)).As(typeof(ILogger<>));
        foreach (var parameter in new[] { typeof(DirectoryScanOperation), typeof(BulkPlaceholderCreator) }
                     .SelectMany(t => t.GetConstructors()[0].GetParameters())
                     .Where(p => p.ParameterType.IsInterface && !p.ParameterType.IsGenericType))
        {
            builder.RegisterInstance(Fake(parameter.ParameterType, calls)).As(parameter.ParameterType);
        }

        using var container = builder.Build();
        var factory = container.Resolve<IOperationFactory>();
        var input = new DirectoryScanInput { FileId = new FileId(7), DirectoryNode = Node("docs", NodeType.Directory) };

        var operation = factory.CreateOperation(input);

        Assert.IsType<DirectoryScanOperation>(operation);
        Assert.Same(input, operation.OperationInput);
        Assert.Throws<ArgumentOutOfRangeException>(() => factory.CreateOperation(new UnlistedInput()));
    }

    [Fact]
    public async Task BulkPlaceholderCreator_CreatesTheNewNodesInOneCall_MarksEach_AndReconcilesTheNewDirectory()
    {
        var calls = new List<(string Name, object[] Args)>();
        var cloudFilter = DispatchProxy.Create<ICloudFilterApiV4, CloudFilter>();
        var creator = new BulkPlaceholderCreator(cloudFilter, Recorder.For<IRalveRiaJournalNodeOperations>(calls),
            Recorder.For<ISyncRootPathProvider>(calls), Recorder.For<IFileOperationWrapper>(calls), new NoCreations(),
            Recorder.For<IJournalPermissionCache>(calls), Recorder.For<IOperationRequestor>(calls),
            Recorder.For<IPathHashConverter>(calls), Recorder.For<IViewOnlyAcl>(calls), NullLogger<BulkPlaceholderCreator>.Instance);
        var file = Node("a.txt", NodeType.File);
        var folder = Node("photos", NodeType.Directory);

        await creator.CreateForNewNodes([file, folder], LocalPath.Parse(@"C:\locker\docs"), Guid.NewGuid(), CancellationToken.None);

        Assert.Equal([file.NodeId, folder.NodeId], ((CloudFilter)(object)cloudFilter).Created.Single().Select(n => n.NodeId));
        Assert.Equal(2, calls.Count(c => c.Name == "MarkNode"));
        var reconcile = Assert.IsType<ReconcileFromRemoteInput>(calls.Single(c => c.Name == "RequestSpecificOperation").Args[0]);
        Assert.Equal(folder.NodeId, reconcile.Node.NodeId);
    }
}
