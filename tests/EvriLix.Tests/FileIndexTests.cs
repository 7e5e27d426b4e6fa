using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using EvriLix.Data.Enums;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.Events.Files;
using EvriLix.FileIndex.Abstract;
using EvriLix.FileIndex.Factories;
using EvriLix.FileIndex.Internal;
using EvriLix.FileIndex.Internal.Cache;
using EvriLix.FileIndex.Internal.Data;
using EvriLix.FileIndex.Internal.Extensions;
using EvriLix.FileIndex.Models;
using Xunit;

namespace EvriLix.Tests;

public sealed class FileIndexTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("evrilix-index-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task LockerFileTree_ListsFindsAndFlattensWhatWasLoaded()
    {
        var loader = new LockerFileCacheLoader(new LockerFileCacheStorage(), new FileSystem.Shared.FileSystem(null));
        var fileId = Guid.NewGuid();
        var tree = await loader.LoadTreeFromItemArray(new[]
        {
            new LockerCacheItem { Type = IndexItemType.Folder, RelativePath = "docs" },
            new LockerCacheItem { Type = IndexItemType.File, RelativePath = Path.Combine("docs", "a.txt"), CloudId = fileId, SizeInBytes = 5 },
            new LockerCacheItem { Type = IndexItemType.File, RelativePath = "b.txt", CloudId = Guid.NewGuid() },
        });

        Assert.Equal(Path.Combine("docs", "a.txt"), tree.FindLeaf(fileId).RelativePath);
        Assert.Equal(new[] { "a.txt" }, tree.ListItemsOnPath("docs").Select(i => i.Name));
        Assert.Null(tree.FindItemByPath(Path.Combine("docs", "c.txt")));
        // The flat form, the one that is saved to the index file, holds every item once.
        Assert.Equal(3, (await tree.FlattenTree()).Length);

        await tree.RemoveItemsByPaths(new[] { Path.Combine("docs", "a.txt") });
        Assert.Null(tree.FindLeaf(fileId));
        Assert.Empty(tree.ListItemsOnPath("docs"));
    }

    [Fact]
    public async Task LockerFileTree_APlaceholderFolderIsFoundAsAPlaceholder()
    {
        var tree = new LockerFileTree();
        await tree.AddOrUpdateItems(new[] { new LockerCacheItem { Type = IndexItemType.Folder, RelativePath = "docs", IsPlaceholder = true } });

        Assert.True(tree.FindItemByPath("docs").ConvertToIndexFile().IsPlaceholder);
    }

    [Fact]
    public async Task TrashBin_ContentsReplaceTheEmptyLockerPlaceholder_AndTheSizeFollows()
    {
        var trash = new TrashBinCacheManager();
        var lockerId = Guid.NewGuid();
        await trash.AddPlaceholderIfNotPresent(lockerId);
        Assert.Equal(0, await trash.GetTotalTreeSize());

        await trash.PopulateIndexFromTrashBinContents(lockerId, new[]
        {
            new RalveRiaTreeMetadataNodeInfo { Id = Guid.NewGuid(), Path = "old.txt", Size = 7, ItemType = CloudItemType.File, ParentLockerId = lockerId },
            new RalveRiaTreeMetadataNodeInfo { Id = Guid.NewGuid(), Path = "gone.txt", Size = 3, ItemType = CloudItemType.File, ParentLockerId = lockerId },
        });

        Assert.Equal(new[] { "gone.txt", "old.txt" }, trash.ListAll().Select(f => f.RelativePath).OrderBy(p => p));
        Assert.DoesNotContain(trash.ListAll(), f => f.IsPlaceholder);
        Assert.Equal(10, await trash.GetTotalTreeSize());

        await trash.RemoveLockerChildren(lockerId);
        Assert.Empty(trash.ListAll());
        Assert.Equal(0, await trash.GetTotalTreeSize());
    }

    [Fact]
    public async Task FileSystemEventAggregator_HandsTheIndexOneBatchGroupedByKind()
    {
        var index = DispatchProxy.Create<ILockerIndexManager, RecordingIndexManager>();
        var recorder = (RecordingIndexManager)(object)index;
        var aggregator = new FileSystemEventAggregator(index);

        await aggregator.ItemCreated("a.txt");
        await aggregator.ItemChanged("b.txt");
        await aggregator.ItemCreated("c.txt");
        await aggregator.ItemMoved("d.txt", Path.Combine("sub", "d.txt"));
        var changes = (AggregatedFileChanges)await recorder.Received.Task.WaitAsync(TimeSpan.FromSeconds(5));

        Assert.Equal(new[] { "a.txt", "c.txt" }, changes.Added);
        Assert.Equal(new[] { "b.txt" }, changes.Changed);
        Assert.Empty(changes.Deleted);
        Assert.Empty(changes.Renamed);
        Assert.Equal(Path.Combine("sub", "d.txt"), changes.Moved.Single().To);
    }

    [Fact]
    public async Task TrashBin_TotalSizeCountsANestedFileOnce()
    {
        var trash = new TrashBinCacheManager();
        var lockerId = Guid.NewGuid();

        await trash.PopulateIndexFromTrashBinContents(lockerId, new[]
        {
            new RalveRiaTreeMetadataNodeInfo { Id = Guid.NewGuid(), Path = "old", ItemType = CloudItemType.Folder, ParentLockerId = lockerId },
            new RalveRiaTreeMetadataNodeInfo { Id = Guid.NewGuid(), Path = Path.Combine("old", "a.txt"), Size = 7, ItemType = CloudItemType.File, ParentLockerId = lockerId },
            new RalveRiaTreeMetadataNodeInfo { Id = Guid.NewGuid(), Path = "b.txt", Size = 3, ItemType = CloudItemType.File, ParentLockerId = lockerId },
        });

        Assert.Equal(10, await trash.GetTotalTreeSize());
    }

    [Fact]
    public async Task LockerFileSystemUpdateManager_AFileMovedInFromOutsideReachesTheIndexAsAdded()
    {
        var index = DispatchProxy.Create<ILockerIndexManager, RecordingIndexManager>();
        var recorder = (RecordingIndexManager)(object)index;
        var manager = new LockerFileSystemUpdateManager(new FileSystemEventAggregatorFactory(m => new FileSystemEventAggregator(m)));
        var lockerRoot = Path.Combine(_root, "box");
        manager.Subscribe(index, lockerRoot);

        await manager.Handle(new NonIgnoredFileMoved(Path.Combine(_root, "outside", "a.txt"), Path.Combine(lockerRoot, "a.txt")), default);
        var changes = (AggregatedFileChanges)await recorder.Received.Task.WaitAsync(TimeSpan.FromSeconds(5));

        Assert.Equal(new[] { "a.txt" }, changes.Added);
    }

    /// <summary>The index manager that the aggregator forwards to: records what reaches it.</summary>
    public class RecordingIndexManager : DispatchProxy
    {
        public TaskCompletionSource<object> Received { get; } = new();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Assert.Equal(nameof(ILockerIndexManager.ProcessFileSystemChanges), targetMethod.Name);
            Received.TrySetResult(args[0]);
            return Task.CompletedTask;
        }
    }
}
