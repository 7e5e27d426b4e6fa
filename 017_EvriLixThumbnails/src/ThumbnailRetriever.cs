/*
 * Produces a BMP thumbnail for a file on disk. The disk path is mapped to a file-tree path and
 * looked up; the node must be a file and the user key pair must be unlocked. The decrypted
 * download is decoded as WebP with a JPEG fallback and re-encoded as BMP into a new memory stream.
 * Any miss along the way returns Stream.Null.
 */
using ImageMagick;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Thumbnails
{
    internal class ThumbnailRetriever : IThumbnailRetriever
    {
        private readonly IThumbnailDownloadService _downloadService;
        private readonly IFileTreeManager _fileTreeManager;
        private readonly ISyncRootPathProvider _syncRootPathProvider;
        private readonly IUserKeyPairManager _userKeyPairManager;

        public ThumbnailRetriever(
            IThumbnailDownloadService downloadService,
            IFileTreeManager fileTreeManager,
            ISyncRootPathProvider syncRootPathProvider,
            IUserKeyPairManager userKeyPairManager)
        {
            _downloadService = downloadService;
            _fileTreeManager = fileTreeManager;
            _syncRootPathProvider = syncRootPathProvider;
            _userKeyPairManager = userKeyPairManager;
        }

        public async Task<Stream> RetrieveThumbnail(string diskPath)
        {
            var treePath = _syncRootPathProvider.ToTreePath(diskPath);

            FileTreeNode node;
            // The null-forgiving out is safe to use only when the lookup returned true, which the
            // next check enforces.
            var fileRetrieved = _fileTreeManager.TryGetNodeWithPath(treePath, out node!);
            // Without an unlocked key pair the thumbnail is not downloaded at all.
            if (!fileRetrieved || node is not FileTreeFile file ||
                !_userKeyPairManager.IsKeyPairUnlocked())
            {
                return Stream.Null;
            }

            var imageStream = await _downloadService.DownloadThumbnail(file);
            // Reference check against the instance the download service returns on missing
            // metadata or failure.
            if (imageStream == Stream.Null)
            {
                return Stream.Null;
            }

            // The image is disposed after conversion; the returned BMP bytes live in their own
            // stream.
            using var image = GetMagickImage(imageStream);
            return new MemoryStream(image.ToByteArray(MagickFormat.Bmp));
        }

        // Thumbnails are encoded as WEBP in this app (see
        // ThumbnailGenerator.GenerateThumbnail); if that decode reports a
        // corrupt image, the bytes are re-read and decoded as JPEG.
        private static MagickImage GetMagickImage(Stream stream)
        {
            try
            {
                return new MagickImage(stream, MagickFormat.WebP);
            }
            catch (MagickCorruptImageErrorException)
            {
                // The failed WebP attempt may have advanced the stream, so it is rewound before
                // the JPEG retry; this relies on the seekable memory stream from the download
                // service.
                stream.Seek(0, SeekOrigin.Begin);
                return new MagickImage(stream, MagickFormat.Jpeg);
            }
        }
    }
}
