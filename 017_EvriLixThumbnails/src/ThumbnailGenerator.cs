using ImageMagick;
using EvriLix.Shared.Contracts;
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Thumbnails
{
    [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Constants")]
    [SuppressMessage("ReSharper", "IdentifierTypo")]
    internal class ThumbnailGenerator : IThumbnailGenerator
    {
        private const int NEEDED_THUMBNAIL_SIZE = 512;

        /// <summary>
        /// Returns null when the header matches no supported format, and WebP bytes otherwise.
        /// Errors from opening or decoding the file propagate.
        /// </summary>
        public async Task<byte[]?> RetrieveThumbnail(string path)
        {
            var format = await DetectSafeFormat(path).ConfigureAwait(false);
            if (format is null)
            {
                return null;
            }
            
            return GenerateThumbnail(path, format.Value);
        }

        /// <summary>
        /// Reads the file's leading magic bytes and decides whether it is one of the
        /// safe formats we support. This deliberately ignores the extension; the
        /// detected format is passed to ImageMagick explicitly.
        /// </summary>
        private static async Task<MagickFormat?> DetectSafeFormat(string path)
        {
            var header = new byte[SafeImageFormatDetector.HeaderBytesNeeded];
            // ReadWrite sharing allows the file to be opened even while another handle has it open
            // for writing.
            await using var stream = new FileStream(
                path,
                FileMode.Open,
                FileAccess.Read,
                FileShare.ReadWrite);

            // A file shorter than 12 bytes gives a short span rather than an exception, and the
            // detector handles short input.
            var read = await stream.ReadAtLeastAsync(header, header.Length, throwOnEndOfStream: false)
                                   .ConfigureAwait(false);
            return SafeImageFormatDetector.Detect(header.AsSpan(0, read));
        }

        private static byte[] GenerateThumbnail(string path, MagickFormat format)
        {
            // The explicit-format constructor takes a format already verified
            // from the file's magic bytes, so nothing is guessed from the file name.
            using var thumbnail = new MagickImage(path, format);

            thumbnail.Quality = 50;
            // Orientation is applied before resizing, so the 512 bound applies to the image as it
            // is displayed.
            thumbnail.AutoOrient();
            thumbnail.SetCompression(CompressionMethod.WebP);

            // Actual resize bounded by width and height
            var geometry = new MagickGeometry(NEEDED_THUMBNAIL_SIZE, NEEDED_THUMBNAIL_SIZE);
            geometry.IgnoreAspectRatio = false;
            // Only images larger than the bound are shrunk, keeping the aspect ratio, e.g.
            // 2048x1024 becomes 512x256. Smaller images keep their size.
            geometry.Greater = true;

            thumbnail.Thumbnail(geometry);
            return thumbnail.ToByteArray(MagickFormat.WebP);
        }
    }
}
