using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Data.Enums;
using EvriLix.Data.FileIndex;
using EvriLix.FileIndex.Index.Factories;
using EvriLix.FileIndex.Index.Services;
using EvriLix.FileSystem.Shared;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.FileSystem.Shared.LockerCreation;
using EvriLix.FileSystem.Shared.Operations;
using EvriLix.FileSystem.Shared.Services.FileClipboard;
using EvriLix.Infrastructure.Configuration.Interfaces;
using EvriLix.Logging.Interfaces;
using File = System.IO.File;
using Xunit;
using Folder = EvriLix.FileSystem.Shared.Structure.Folder;

namespace EvriLix.Tests;

public sealed class FileSystemSharedTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("evrilix-fs-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public void IndexFileFactory_IndexesTheFolderContentRelativeToTheMountPath()
    {
        Directory.CreateDirectory(Path.Combine(_root, "docs"));
        File.WriteAllText(Path.Combine(_root, "docs", "a.txt"), "a");
        var factory = new IndexFileFactory(null, new PathWithinLockerResolver(null));

        var index = new Folder(_root).GetContent(SearchOption.AllDirectories)
            .Select(item => factory.CreateFromFileSystemInfo(item, _root))
            .ToDictionary(f => f.RelativePath, f => f.ItemType);

        Assert.Equal(IndexItemType.Directory, index["docs"]);
        Assert.Equal(IndexItemType.File, index[Path.Combine("docs", "a.txt")]);
        Assert.Equal(2, index.Count);
    }

    [Fact]
    public void IndexFileFactory_CreateFromPath_FollowsAChangeOnDisk()
    {
        var path = Path.Combine(_root, "x");
        var factory = new IndexFileFactory(null, new PathWithinLockerResolver(null));

        // A path that does not exist yet, or no longer, counts as a file.
        Assert.Equal(IndexItemType.File, factory.CreateFromFileSystemInfo(ZetaLongPaths.ZlpFileInfo.FromString(path), _root).ItemType);
        Directory.CreateDirectory(path);
        Assert.Equal(IndexItemType.Directory, factory.CreateFromFileSystemInfo(ZetaLongPaths.ZlpDirectoryInfo.FromString(path), _root).ItemType);
    }

    [Fact]
    public void ResolveUniquePath_NumbersTheBaseNameOnly()
    {
        var taken = Path.Combine(_root, "a.txt");
        File.WriteAllText(taken, "a");
        File.WriteAllText(Path.Combine(_root, "a (1).txt"), "a");

        Assert.Equal(Path.Combine(_root, "a (2).txt"), FileSystemManagerHelper.ResolveUniquePath(taken));
        // Names only the caller knows of count as taken too, ignoring case; the disk is skipped with ignoreLocal.
        Assert.Equal(Path.Combine(_root, "a (1).txt"),
            FileSystemManagerHelper.ResolveUniquePath(taken, new[] { taken.ToUpperInvariant() }, ignoreLocal: true));
    }

    [Fact]
    public void ResolveFolderUniquePath_KeepsTheLockerExtensionLast()
    {
        Directory.CreateDirectory(Path.Combine(_root, "box.locker"));

        Assert.Equal(Path.Combine(_root, "box (1).locker"), FileSystemManagerHelper.ResolveFolderUniquePath(Path.Combine(_root, "box.locker")));
        Assert.Equal(Path.Combine(_root, "free"), FileSystemManagerHelper.ResolveFolderUniquePath(Path.Combine(_root, "free")));
    }

    [Fact]
    public void FolderContents_ListsFilesAndFoldersAsTheirStructureItems()
    {
        Directory.CreateDirectory(Path.Combine(_root, "sub"));
        File.WriteAllText(Path.Combine(_root, "f.bin"), "f");

        var contents = new Folder(_root).Contents().ToList();

        Assert.IsType<Folder>(contents.Single(c => c.Path.EndsWith("sub")));
        Assert.IsType<EvriLix.FileSystem.Shared.Structure.File>(contents.Single(c => c.Path.EndsWith("f.bin")));
        Assert.Empty(new Folder(Path.Combine(_root, "missing")).Contents());
    }

    [Fact]
    public void FileClipboardService_HoldsAPathOncePerAction_AndTellsItsLocker()
    {
        var clipboard = new FileClipboardService();
        var file = new EvriLix.FileSystem.Shared.Structure.File(Path.Combine(_root, "a.txt"));

        clipboard.Add(new[] { file, file }, FileCopyMoveAction.Move, null);
        clipboard.Add(file, FileCopyMoveAction.Copy, null);

        Assert.Single(clipboard.GetAllFiles(FileCopyMoveAction.Move));
        Assert.Single(clipboard.GetAllFiles(FileCopyMoveAction.Copy));
        Assert.True(clipboard.HasItemsFromLocker(_root));
        Assert.False(clipboard.HasItemsFromLocker(_root + "-other"));
        clipboard.RemoveAll();
        Assert.False(clipboard.HasItems());
    }

    [Fact]
    public async Task LockerContainerCreator_Create_WithoutInternet_FailsBeforeWritingAnything()
    {
        var calls = new List<(string, object[])>();
        var creator = new LockerContainerCreator(null, new Offline(), null,
            SyncEngineDecisionTests.Recorder.For<IConfigCreator>(calls), SyncEngineDecisionTests.Recorder.For<IMelranexLogger>(calls));

        var result = await creator.Create(new Folder(Path.Combine(_root, "new")));

        Assert.False(result.Success);
        Assert.Equal("No internet access", result.Error);
        Assert.Empty(Directory.GetFileSystemEntries(_root));
        Assert.DoesNotContain(calls, call => call.Item1 == nameof(IConfigCreator.Create));
    }

    [Fact]
    public async Task FileDeleteOperation_APermanentDeleteRemovesTheFile()
    {
        var path = Path.Combine(_root, "secret.txt");
        File.WriteAllText(path, "secret");
        var calls = new List<(string, object[])>();
        var delete = new FileDeleteOperation(new EvriLix.FileSystem.Shared.Structure.File(path), true, SyncEngineDecisionTests.Recorder.For<IMelranexLogger>(calls))
        {
            ProgressHandler = SyncEngineDecisionTests.Recorder.For<IFileSystemOperationProgressHandler>(calls),
        };

        var result = await delete.ExecuteAsync();

        Assert.True(result.Success);
        Assert.False(File.Exists(path));
    }

    private sealed class Offline : EvriLix.Data.Contracts.IConnectivityClient
    {
        public Task<bool> IsInternetConnectionAvailable(bool forceCheck = false) => Task.FromResult(false);

        public Task VerifyAuthenticationToken() => Task.CompletedTask;
    }
}
