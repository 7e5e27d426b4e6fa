using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using EvriLix.CloudFilter;
using EvriLix.CloudFilter.CallbackHandlers;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.V4;
using Microsoft.Extensions.Logging.Abstractions;
using R3;
using Xunit;

namespace EvriLix.Tests;

public class CloudFilterTests
{
    private sealed class Callbacks : ICallbacksSource
    {
        public readonly Subject<CallbackData<FetchDataCallbackParameters>> Fetch = new();
        public readonly Subject<CallbackData<RenameCallbackParameters>> Rename = new();

        public Observable<CallbackData<FetchDataCallbackParameters>> FetchDataSource => Fetch;
        public Observable<CallbackData> CancelFetchDataSubject => Observable.Empty<CallbackData>();
        public Observable<CallbackData> DehydrateSubject => Observable.Empty<CallbackData>();
        public Observable<CallbackData> OpenSource => Observable.Empty<CallbackData>();
        public Observable<CallbackData<CloseCompletionCallbackParameters>> CloseSource => Observable.Empty<CallbackData<CloseCompletionCallbackParameters>>();
        public Observable<CallbackData<DeleteCallbackParameters>> DeleteSource => Observable.Empty<CallbackData<DeleteCallbackParameters>>();
        public Observable<CallbackData> DeleteCompletionSource => Observable.Empty<CallbackData>();
        public Observable<CallbackData<RenameCallbackParameters>> RenameSource => Rename;
        public Observable<CallbackData<RenameCompletionCallbackParameters>> RenameCompletionSource => Observable.Empty<CallbackData<RenameCompletionCallbackParameters>>();
        public Observable<CallbackData<ValidateDataCallbackParameters>> ValidateDataSource => Observable.Empty<CallbackData<ValidateDataCallbackParameters>>();
    }

    private sealed class Release : IRuntimeInformation
    {
        public bool IsDebug() => false;
        public bool IsQA() => false;
        public bool IsRC() => false;
        public bool IsProd() => true;
        public bool IsObfuscated() => true;
    }

    public class NoHandler : DispatchProxy
    {
        protected override object Invoke(MethodInfo targetMethod, object[] args) => null;
    }

    /// <summary>The file tree's node map, the only member that the guard reads.</summary>
    public class Tree : DispatchProxy
    {
        public Dictionary<Guid, FileTreeNode> Nodes = new();
        protected override object Invoke(MethodInfo targetMethod, object[] args) => Nodes;
    }

    /// <summary>Cloud storage that holds the given objects: GetObjects(ids) lists those among the ids.</summary>
    public class Storage : DispatchProxy
    {
        public Guid[] Held = [];
        protected override object Invoke(MethodInfo targetMethod, object[] args) => Held.Intersect((Guid[])args[0]).ToAsyncEnumerable();
    }

    private static FileTreeFile File(string path) => new()
    {
        Path = path, Id = Guid.NewGuid(), LockerId = Guid.NewGuid(), ModTime = 0,
        Checksum = "", IV = [], Key = [], Tag = [], Size = 1, Url = Guid.NewGuid(),
    };

    private static CallbackData<T> Callback<T>(CallbackType type, T parameters) => new()
    {
        CallbackType = type,
        FileId = (FileId)7L,
        Identity = default,
        Path = LocalPath.Parse(@"C:\EvriLix\a.txt"),
        ProcessInfo = new ProcessInfo { ProcessId = 1, SessionId = 1, PackageName = "", ImagePath = "" },
        ConnectionKey = 1,
        TransferKey = 2,
        RequestKey = 3,
        CorrelationVectorVersion = 0,
        CorrelationVector = [],
        Parameters = parameters,
    };

    [Fact]
    public void LockGuard_WhileLocked_WithholdsDataCallbacksAndPassesTheOthers()
    {
        var inner = new Callbacks();
        var journal = new RalveRiaJournalInfo { IsUnlocked = false };
        var guard = new CallbackLockGuard(inner, journal, new Release(), NullLogger<CallbackLockGuard>.Instance);
        var fetched = new List<CallbackData>();
        var renamed = new List<CallbackData>();
        using var a = guard.FetchDataSource.Subscribe(fetched.Add);
        using var b = guard.RenameSource.Subscribe(renamed.Add);

        // Locked: the fetch is answered (here the native answer fails and is logged) and withheld.
        inner.Fetch.OnNext(Callback(CallbackType.FetchData, new FetchDataCallbackParameters { RequiredFileOffset = 0, RequiredLength = 4096 }));
        inner.Rename.OnNext(Callback(CallbackType.Rename, new RenameCallbackParameters { TargetPath = LocalPath.Parse(@"C:\EvriLix\b.txt") }));
        Assert.Empty(fetched);
        Assert.Single(renamed);

        journal.IsUnlocked = true;
        inner.Fetch.OnNext(Callback(CallbackType.FetchData, new FetchDataCallbackParameters { RequiredFileOffset = 0, RequiredLength = 4096 }));
        Assert.Single(fetched);
    }

    [Fact]
    public void Mapper_Char129_RoundTripsTheBytesAndRejectsOtherLengths()
    {
        var bytes = new byte[129];
        new Random(3).NextBytes(bytes);

        Assert.Equal(bytes, bytes.ToChar129().ToByteArray());
        Assert.Throws<ArgumentException>(() => new byte[128].ToChar129());
    }

    [Fact]
    public async Task DehydrationGuard_AsTheV3ModuleRegistersIt_AllowsOnlyAFileWhoseContentTheCloudHolds()
    {
        var stored = File("a/stored.txt");
        var local = File("a/local.txt");
        var tree = DispatchProxy.Create<IFileTreeManager, Tree>();
        ((Tree)(object)tree).Nodes = new() { [stored.Id] = stored, [local.Id] = local };
        var storage = DispatchProxy.Create<ICloudStorageService, Storage>();
        ((Storage)(object)storage).Held = [stored.Url];

        var builder = new ContainerBuilder();
        builder.RegisterModule<CloudFilterModule.V3>();
        builder.RegisterInstance(tree).As<IFileTreeManager>();
        builder.RegisterInstance(storage).As<ICloudStorageService>();
        builder.RegisterGeneric((_, types) => DispatchProxy.Create(typeof(IExceptionHandler<>).MakeGenericType(types), typeof(NoHandler)))
            .As(typeof(IExceptionHandler<>));
        using var container = builder.Build();
        var guard = container.Resolve<IDehydrationGuard>();

        Assert.True(await guard.CanDehydrate(stored.Id, Guid.Empty));
        Assert.False(await guard.CanDehydrate(local.Id, Guid.Empty));
        // A file that the tree does not hold is refused, not thrown.
        Assert.False(await guard.CanDehydrate(Guid.NewGuid(), Guid.Empty));
    }
}
