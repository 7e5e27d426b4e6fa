using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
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
}
