/*
 * Turns a disk path into a BMP thumbnail stream. It reads the file's placeholder identity through
 * the cloud filter API, traces that identity to a journal node, and then looks in the shared
 * thumbnail storage by journal id and sequence. On a miss it asks the fetcher, which downloads
 * this node's thumbnail in a batch with its neighbours and fills the same storage. Each of the
 * three early exits returns Stream.Null instead of an error.
 */
using ImageMagick;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using System.IO;
using System.Runtime.InteropServices;

namespace EvriLix.Thumbnails;

/// <summary>
/// Handles fetching the thumbnail bytes when we explicitly know we have a thumbnail for the requested file
/// </summary>
internal class ThumbnailRetrieverV4 : IThumbnailRetriever
{
    private readonly IUserKeyPairManager _userKeyPairManager;

    private readonly ICloudFilterApiV4 _cloudFilterApi;
    private readonly IRalveRiaJournalNodeOperations _ralveRiaJournalNodeOperations;
    private readonly IMagickImageFactory _magickImageFactory;
    private readonly IThumbnailStorage _thumbnailStorage;
    private readonly IThumbnailFetcher _thumbnailFetcher;

    private readonly IFileOperationWrapper _fileOperationWrapper;

    public ThumbnailRetrieverV4(IUserKeyPairManager userKeyPairManager,
        ICloudFilterApiV4 cloudFilterApi,
        IRalveRiaJournalNodeOperations ralveRiaJournalNodeOperations,
        IMagickImageFactory magickImageFactory,
        IThumbnailStorage thumbnailStorage,
        IThumbnailFetcher thumbnailFetcher, 
        IFileOperationWrapper fileOperationWrapper)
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
        if (!_userKeyPairManager.IsKeyPairUnlocked())
        {
            return Stream.Null;
        }

        BasicPlaceholderInfo<FileIdentityV4>? basicPlaceholderInfo;
        // The handle is disposed before any await, so it is held only while the placeholder info
        // is read.
        using (SafeHandle fileHandle = _fileOperationWrapper.OpenHandle(diskPath))
        {
            basicPlaceholderInfo = _cloudFilterApi.GetBasicPlaceholderInfo(fileHandle);
        }

        if (basicPlaceholderInfo == null)
            return Stream.Null;

        TracedNode tracedNode = await _ralveRiaJournalNodeOperations
            .TraceNode(basicPlaceholderInfo.FileIdentity)
            .Operation();

        if (!tracedNode.IsAlive || !tracedNode.Node.HasThumbnail)
        {
            return Stream.Null;
        }

        // This is the same key shape the fetcher and storage use, so a hit here finds thumbnails
        // cached by earlier batch fetches.
        ThumbnailCacheKey key = new ThumbnailCacheKey(tracedNode.Node.Reference.JournalId, tracedNode.Node.Reference.Sequence);

        RalveRiaThumbnail nlThumbnail;
        if (_thumbnailStorage.TryGetThumbnail(key, out RalveRiaThumbnail foundThumbnail))
        {
            nlThumbnail = foundThumbnail;
        }
        else
        {
            nlThumbnail = await _thumbnailFetcher.FetchThumbnails(tracedNode.Node, diskPath);
        }

        using IMagickImage magickImage = _magickImageFactory.GetMagickImage(nlThumbnail.ImageBytes);
        // ToByteArray produces a separate array, so the returned MemoryStream stays usable after
        // the image is disposed at method exit.
        return new MemoryStream(magickImage.ToByteArray(MagickFormat.Bmp));
    }
}
