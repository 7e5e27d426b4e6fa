/*
 * Wraps raw image bytes in a Magick.NET image behind an interface.
 */
using ImageMagick;

namespace EvriLix.Thumbnails;

public class MagickImageFactory : IMagickImageFactory
{
    public IMagickImage GetMagickImage(byte[] imageBytes)
        => new MagickImage(imageBytes);
}
