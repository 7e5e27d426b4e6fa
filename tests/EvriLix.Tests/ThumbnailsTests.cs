using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.Thumbnails;
using ImageMagick;
using Xunit;

namespace EvriLix.Tests;

public class ThumbnailsTests
{
    [Fact]
    public async Task ThumbnailGenerator_ShrinksImageToWebPWithinBoundAndSkipsUnknownFiles()
    {
        var image = Path.GetTempFileName();
        var text = Path.GetTempFileName();
        try
        {
            using (var source = new MagickImage(MagickColors.Red, 2048, 1024))
            {
                await source.WriteAsync(image, MagickFormat.Png);
            }
            await File.WriteAllTextAsync(text, "not an image at all");

            var generator = new ThumbnailGenerator();
            var bytes = await generator.RetrieveThumbnail(image);

            using var thumbnail = new MagickImage(bytes!);
            Assert.Equal(MagickFormat.WebP, thumbnail.Format);
            Assert.Equal(512u, thumbnail.Width);
            Assert.Equal(256u, thumbnail.Height);
            Assert.Null(await generator.RetrieveThumbnail(text));
        }
        finally
        {
            File.Delete(image);
            File.Delete(text);
        }
    }

    [Fact]
    public void SafeImageFormatDetector_ReadsSignaturesNotNames()
    {
        Assert.Equal(MagickFormat.Jpeg, SafeImageFormatDetector.Detect([0xFF, 0xD8, 0xFF, 0xE0]));
        Assert.Equal(MagickFormat.Gif, SafeImageFormatDetector.Detect("GIF89a.."u8));
        Assert.Equal(MagickFormat.WebP, SafeImageFormatDetector.Detect("RIFF\0\0\0\0WEBP"u8));
        Assert.Equal(MagickFormat.Heic, SafeImageFormatDetector.Detect("\0\0\0\u0018ftypheic"u8));
        Assert.Null(SafeImageFormatDetector.Detect("\0\0\0\u0018ftypisom"u8));
        Assert.Null(SafeImageFormatDetector.Detect("\0\0\0\u0018ftyphe"u8));
        Assert.Null(SafeImageFormatDetector.Detect([0xFF, 0xD8]));
    }

    [Fact]
    public async Task ThumbnailStorage_OneDownloadPerKeyAndWaitersGetItsResult()
    {
        var storage = new ThumbnailStorage();
        var key = new ThumbnailCacheKey(Guid.NewGuid(), 3);
        var thumbnail = new RalveRiaThumbnail { ImageBytes = [1, 2, 3], NodeReference = new NodeReference(key.JournalId, 3) };
        var download = new TaskCompletionSource<RalveRiaThumbnail>();

        Assert.True(storage.ReserveDownload(key));
        Assert.False(storage.ReserveDownload(key));
        var waiter = storage.GetThumbnail(key);
        var update = storage.UpdateStorage(key, download.Task);
        download.SetResult(thumbnail);
        await update;

        Assert.Same(thumbnail, await waiter);
        Assert.True(storage.TryGetThumbnail(key, out var cached));
        Assert.Same(thumbnail, cached);
        Assert.False(storage.ReserveDownload(key));
    }

    [Fact]
    public async Task ThumbnailStorage_FailedOrUnreservedDownloadsAreReported()
    {
        var storage = new ThumbnailStorage();
        var key = new ThumbnailCacheKey(Guid.NewGuid(), 1);

        await Assert.ThrowsAsync<InvalidOperationException>(() => storage.UpdateStorage(key, Task.FromResult<RalveRiaThumbnail>(null!)));
        await Assert.ThrowsAsync<KeyNotFoundException>(() => storage.GetThumbnail(key));

        Assert.True(storage.ReserveDownload(key));
        var waiter = storage.GetThumbnail(key);
        await storage.UpdateStorage(key, Task.FromException<RalveRiaThumbnail>(new IOException("offline")));

        await Assert.ThrowsAsync<IOException>(() => waiter);
        Assert.True(storage.ReserveDownload(key));
    }

    [Fact]
    public async Task ThumbnailFetcher_ReleasesTheReservedKeysWhenTheBatchDownloadFails()
    {
        T Fake<T>(Dictionary<string, object> returns) where T : class => SysTrayTests.Recorder.For<T>([], returns);
        var root = LocalPath.Parse(@"C:\Sync");
        var journal = Guid.NewGuid();
        var node = new Node
        {
            Reference = new NodeReference(journal, 5), NodeId = Guid.NewGuid(), Name = "a.jpg", Size = 1, HasThumbnail = true,
            NodeType = NodeType.File, ModTime = DateTimeOffset.Now, LocalNodeInfo = null,
        };
        var download = new RalveRiaOperation<IEnumerable<Task<RalveRiaThumbnail>>>
        {
            Operation = () => Task.FromException<IEnumerable<Task<RalveRiaThumbnail>>>(new IOException("offline")),
            Progress = R3.Observable.Empty<double>(),
        };
        var storage = new ThumbnailStorage();
        var fetcher = new ThumbnailFetcher(
            Fake<IRalveRiaJournalNodeOperations>(new() { ["ListNodesRaw"] = Task.FromResult(new[] { node }), ["DownloadThumbnails"] = download }),
            storage, Fake<ICloudFilterApiV4>(new()), Fake<ISyncRootPathProvider>(new() { ["GetRootPath"] = root }),
            Fake<IFileOperationWrapper>(new()), Fake<IRalveRiaJournalInfo>(new() { ["get_RootJournalId"] = journal }));

        await Assert.ThrowsAsync<IOException>(() => fetcher.FetchThumbnails(node, Path.Combine(root.ToString(), "a.jpg")));
        Assert.True(storage.ReserveDownload(new ThumbnailCacheKey(journal, 5)));
    }
}
