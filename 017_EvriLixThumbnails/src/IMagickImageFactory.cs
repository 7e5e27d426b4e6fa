/*
 * Abstracts turning raw image bytes into an ImageMagick image object.
 */
using ImageMagick;
using ImageMagick.Formats;

namespace EvriLix.Thumbnails;

public interface IMagickImageFactory
{
    IMagickImage GetMagickImage(byte[] imageBytes);
}
