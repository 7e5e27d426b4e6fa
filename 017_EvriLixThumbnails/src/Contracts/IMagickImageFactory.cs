using System.Buffers;
using ImageMagick;
using EvriLix.Thumbnails.Contracts;
namespace EvriLix.Thumbnails.Contracts;
/// <summary>
/// Image processing utility used to create image-thumbnails.
/// </summary>
public interface IMagickImageFactory
{
    /// <summary>
    /// Creates a magick image from image bytes.
    /// </summary>
    /// <param name="imageBytes">Image bytes.</param>
    /// <returns>A magick image.</returns>
    IMagickImage GetMagickImage(byte[] imageBytes);
}
