using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using EvriLix.FileTreeModule;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Win32.SafeHandles;
using Xunit;

namespace EvriLix.Tests;

public class FileTreeModuleTests
{
    [Fact]
    public void Mapper_KeysLockerRootByLockerIdAndRefusesFileWithoutCrypto()
    {
        var lockerId = Guid.NewGuid();
        LockerFile Item(string path, LockerItemType type) => new LockerFile
        {
            Id = Guid.NewGuid(), IsDeleted = false, ModTime = 1, Path = path, Size = 0, Type = type,
        };

        Assert.Equal(lockerId, Mapper.ToNode(Item("", LockerItemType.Directory), lockerId).Id);
        var dir = Item("Docs", LockerItemType.Directory);
        Assert.Equal(dir.Id, Mapper.ToNode(dir, lockerId).Id);
        Assert.Throws<ArgumentNullException>(() => Mapper.ToNode(Item("Docs/a.txt", LockerItemType.File), lockerId));
    }

    private static readonly LocalPath Root = LocalPath.Parse(@"C:\Lockers");

    /// <summary>The lockers' store and the sync root, where the third locker's folder already stands as "Docs (old)".</summary>
    public class SyncRoot : DispatchProxy
    {
        public static Locker[] Lockers;
        public static Guid PresentLocker;

        protected override object Invoke(MethodInfo method, object[] args) => method.Name switch
        {
            "GetLockers" => Task.FromResult(Lockers),
            "GetRootPath" => Root,
            "EnumerateDirectories" => new List<LocalPath> { Root.Combine("Docs (old)") },
            "OpenHandle" => new SafeFileHandle(IntPtr.Zero, false),
            "HasCloudTag" => true,
            "TryGetBasicPlaceholderInfo" => new BasicPlaceholderInfo
            {
                PinState = default, InSyncState = default, FileId = default, SyncRootFileId = default,
                FileIdentity = new FileIdentity { Id = PresentLocker, LockerId = PresentLocker },
            },
            "ToTreePath" => "Docs (old)",
            _ => throw new NotSupportedException(method.Name),
        };
    }

    /// <summary>The sync root once "Docs/Old" was renamed on disk: nothing stands under the old path, nor at "Docs/Gone".</summary>
    public class RenamedFolder : DispatchProxy
    {
        public static Dictionary<Guid, FileTreeNode> Nodes;
        public static List<string> Placeholders = new();

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name == "CreatePlaceholders")
            {
                Placeholders.AddRange(((FileTreeNode[])args[0]).Select(n => n.Path));
                return Array.Empty<FailedPlaceholderCreate>();
            }

            return method.Name switch
            {
                "get_FileTreeNodes" => Nodes,
                "FromTreePath" => Root.Join((string)args[0]),
                "FileExists" => false,
                "DirectoryExists" => !args[0].ToString().Contains("Old") && !args[0].ToString().Contains("Gone"),
                _ => throw new NotSupportedException(method.Name),
            };
        }
    }

    [Fact]
    public void ReconcilerPlaceholderCreator_GivesNoPlaceholderUnderTheOldPathOfAFolderRenamedOnDisk()
    {
        var root = FileTreeBuilder.GetRoot();
        FileTreeNode Dir(string path, FileTreeNode parent) =>
            new FileTreeDirectory { Path = path, Parent = parent, Id = Guid.NewGuid(), LockerId = root.Id, ModTime = 1 };
        var docs = Dir("Docs/", root);
        var old = Dir("Docs/Old/", docs);
        RenamedFolder.Nodes = new[] { root, docs, old, Dir("Docs/Old/Sub/", old), Dir("Docs/Gone/", docs) }.ToDictionary(n => n.Id);
        T Fake<T>() => DispatchProxy.Create<T, RenamedFolder>();

        // The request ChangedAndRenamedHandler makes for the folder: its new local path, and its old one from the tree.
        var rename = new FileOperationRequest(FileOperation.ChangeFileTreePath, Root.Join("Docs", "New").ToString(), Root.Join(old.Path).ToString());
        new ReconcilerPlaceholderCreator(NullLogger<ReconcilerPlaceholderCreator>.Instance, Fake<IFileOperationWrapper>(),
            Fake<ISyncRootPathProvider>(), Fake<IFileTreeManager>(), Fake<ICloudFilterApi>()).CreateMissingPlaceholders([rename], []);

        Assert.Equal(["Docs/Gone/"], RenamedFolder.Placeholders);
    }

    [Fact]
    public async Task FileTreeBuilder_NamesLockersOfOneNameApart_KeepingAFolderThatStandsAlready()
    {
        Locker Docs(int n) => new()
        {
            Id = new Guid(n, 0, 0, new byte[8]), Name = "Docs", TreeItem = null, DefinitionItem = null, RequestFolderItem = null,
            ThumbnailsMetadata = null, FileTreeVersion = "1", LockerVersion = 1,
            Files = [new LockerFile { Id = Guid.NewGuid(), IsDeleted = false, ModTime = 1, Path = "", Size = 0, Type = LockerItemType.Directory }],
        };
        SyncRoot.Lockers = [Docs(3), Docs(1), Docs(2)];
        SyncRoot.PresentLocker = SyncRoot.Lockers[0].Id;
        T Fake<T>() => DispatchProxy.Create<T, SyncRoot>();

        var tree = await new FileTreeBuilder(Fake<ILockersRepository>(), Fake<ICloudFilterApi>(), Fake<IPathHashConverter>(),
            Fake<ISyncRootPathProvider>(), Fake<IFileOperationWrapper>(), Fake<IExceptionHandler<FileTreeBuilder>>(),
            NullLogger<FileTreeBuilder>.Instance).Build();

        Assert.Equal("Docs/", tree[new Guid(1, 0, 0, new byte[8])].Path);
        Assert.Equal("Docs (2)/", tree[new Guid(2, 0, 0, new byte[8])].Path);
        Assert.Equal("Docs (old)/", tree[new Guid(3, 0, 0, new byte[8])].Path);
    }

    /// <summary>The sync root where "Docs/old.txt", edited here, stands for the node that another machine renamed to "Docs/new.txt".</summary>
    public class EditedAndRenamedRemotely : DispatchProxy
    {
        public static FileTreeFile Node;
        public static List<string> Calls = new();

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name is "Move" or "SetInSyncState")
                Calls.Add($"{method.Name} {string.Join(" ", args)}");
            if (method.Name == "TryGetNodeWithPath" || method.Name == "TryGetCachedLocker")
                args[1] = null;

            return method.Name switch
            {
                "GetBasicPlaceholderInfo" => new BasicPlaceholderInfo
                {
                    PinState = default, InSyncState = FileInSyncState.NotInSync, FileId = default, SyncRootFileId = default,
                    FileIdentity = new FileIdentity { Id = Node.Id, LockerId = Node.LockerId, ModTime = Node.ModTime },
                },
                "get_FileTreeNodes" => new Dictionary<Guid, FileTreeNode> { [Node.Id] = Node },
                "get_LockersWithoutContent" => new Dictionary<Guid, HashSet<Guid>>(),
                "ToTreePath" => "Docs/old.txt",
                "FromTreePath" => Root.Join((string)args[0]),
                "GetFor" => DispatchProxy.Create<IReconcilerHandler, EditedAndRenamedRemotely>(),
                // The content handler of a file edited here: an upload at the path that it is given.
                "Reconcile" => Task.FromResult(new ReconcilerHandlerResult
                {
                    OperationRequests = [new FileOperationRequest(FileOperation.UploadFile, (string)args[0])],
                }),
                "Move" or "SetInSyncState" => null,
                _ => method.ReturnType == typeof(bool) ? false : throw new NotSupportedException(method.Name),
            };
        }
    }

    [Fact]
    public async Task ChangedAndRenamedHandler_UploadsAFileEditedHereAtTheNameItWasMovedTo_AndLeavesItPending()
    {
        var lockerId = Guid.NewGuid();
        EditedAndRenamedRemotely.Node = new FileTreeFile
        {
            Path = "Docs/new.txt", Id = Guid.NewGuid(), LockerId = lockerId, ModTime = 1, Checksum = "c", IV = [], Key = [], Size = 1, Tag = [],
            Url = Guid.NewGuid(),
        };
        T Fake<T>() => DispatchProxy.Create<T, EditedAndRenamedRemotely>();
        var oldPath = Root.Join("Docs", "old.txt").ToString();
        var newPath = Root.Join("Docs/new.txt").ToString();
        var info = new ReconciledFileInfo(Fake<ICloudFilterApi>(), Fake<IFileTreeManager>(), Fake<ISyncRootPathProvider>(),
            Fake<ILockersRepository>(), Fake<IFileTreeVersionManager>(), Fake<IFileOperationWrapper>(), Fake<ICorruptedLockersManager>(),
            Fake<ICloudStorageCleaner>());
        info.Init(new FileSystemItem { Path = oldPath, IsDirectory = false });

        var result = await new ChangedAndRenamedHandler(info, Fake<ISyncRootPathProvider>(), Fake<ICloudFilterApi>(), Fake<IFileOperationWrapper>(),
            Fake<IReconcilerHandlerFactory>(), NullLogger<ChangedAndRenamedHandler>.Instance).Reconcile(oldPath, new ReconciliationState { LocallyExistingFileIds = [] });

        Assert.Equal([new FileOperationRequest(FileOperation.UploadFile, newPath)], result.OperationRequests);
        Assert.Equal([$"Move {oldPath} {newPath}"], EditedAndRenamedRemotely.Calls);
    }
}
