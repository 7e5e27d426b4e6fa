/*
 * Turns a file path on disk into a BMP thumbnail stream. It returns an empty stream when the
 * user's key pair is locked, when the file has no placeholder info, or when the traced node is
 * gone or has no thumbnail. Otherwise it takes the thumbnail from storage or asks the fetcher,
 * which also prefetches nearby files. It then converts the image bytes to BMP with ImageMagick.
 */
using ImageMagick;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Thumbnails;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using EvriLix.Thumbnails.Contracts;
using EvriLix.Thumbnails.Models;

namespace EvriLix.Thumbnails.V4;

internal class ThumbnailRetrieverV4 : IThumbnailRetriever
{
    private readonly IUserKeyPairManager _userKeyPairManager;
    private readonly ICloudFilterApiV4 _cloudFilterApi;
    private readonly IRalveRiaJournalNodeOperations _ralveRiaJournalNodeOperations;
    private readonly IMagickImageFactory _magickImageFactory;
    private readonly IThumbnailStorage _thumbnailStorage;
    private readonly IThumbnailFetcher _thumbnailFetcher;
    private readonly IFileOperationWrapper _fileOperationWrapper;

    public ThumbnailRetrieverV4(IUserKeyPairManager userKeyPairManager, ICloudFilterApiV4 cloudFilterApi, IRalveRiaJournalNodeOperations ralveRiaJournalNodeOperations, IMagickImageFactory magickImageFactory, IThumbnailStorage thumbnailStorage, IThumbnailFetcher thumbnailFetcher, IFileOperationWrapper fileOperationWrapper)
    {
        _userKeyPairManager = userKeyPairManager;
        _cloudFilterApi = cloudFilterApi;
        _ralveRiaJournalNodeOperations = ralveRiaJournalNodeOperations;
        _magickImageFactory = magickImageFactory;
        _thumbnailStorage = thumbnailStorage;
        _thumbnailFetcher = thumbnailFetcher;
        _fileOperationWrapper = fileOperationWrapper;
    }

    public async Task<Stream> RetrieveThumbnail(string diskPath)
    {
        // A locked key pair yields an empty stream instead of an error.
        if (!_userKeyPairManager.IsKeyPairUnlocked())
        {
            return Stream.Null;
        }

        BasicPlaceholderInfo<FileIdentityV4>? placeholderInfo;
        // The handle is released right after the placeholder query.
        using (var handle = _fileOperationWrapper.OpenHandle(diskPath, DesiredAccess.None, FileShare.Read | FileShare.Write | FileShare.Delete, false))
        {
            placeholderInfo = _cloudFilterApi.GetBasicPlaceholderInfo(handle);
        }

        if (placeholderInfo == null)
        {
            return Stream.Null;
        }

        // Resolves the placeholder's identity to the current node; the trace is not cancellable.
        var node = await _ralveRiaJournalNodeOperations.TraceNode(placeholderInfo.FileIdentity, CancellationToken.None).Operation();
        if (!node.IsAlive || !node.Node.HasThumbnail)
        {
            return Stream.Null;
        }

        var requestedThumbnailKey = new ThumbnailCacheKey(node.Node.Reference.JournalId, node.Node.Reference.Sequence);
        // Only finished thumbnails are visible to TryGetThumbnail; on a miss, the fetcher either
        // starts downloads or waits on ones already pending.
        var requestedThumbnail = _thumbnailStorage.TryGetThumbnail(requestedThumbnailKey, out var storedThumbnail) ?
            storedThumbnail :
            await _thumbnailFetcher.FetchThumbnails(node.Node, diskPath);

        // The image is disposed after conversion, while the returned MemoryStream holds its own
        // BMP byte array.
        using var magickImage = _magickImageFactory.GetMagickImage(requestedThumbnail.ImageBytes);
        return new MemoryStream(magickImage.ToByteArray(MagickFormat.Bmp));
    }
}
