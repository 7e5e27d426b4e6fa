using ImageMagick;

namespace EvriLix.Thumbnails;

/// <summary>
/// Detects the image format from a fixed byte signature (magic number) rather than
/// trusting the file extension or ImageMagick's automatic format guessing.
/// </summary>
internal static class SafeImageFormatDetector
{
    /// <summary>
    /// Minimum number of leading bytes required to run every supported check.
    /// </summary>
    internal const int HeaderBytesNeeded = 12;

    /// <summary>
    /// Returns null for unknown or too-short input. Checks run in order and the first match wins. A
    /// 2-byte "BM" header is already enough to report Bmp.
    /// </summary>
    public static MagickFormat? Detect(ReadOnlySpan<byte> header)
    {
        // JPEG: FF D8 FF — any variant (JFIF, EXIF, raw JPEG)
        if (Matches(header, offset: 0, [0xFF, 0xD8, 0xFF]))
        {
            return MagickFormat.Jpeg;
        }

        // PNG: 89 50 4E 47 0D 0A 1A 0A
        if (Matches(header, offset: 0, [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]))
        {
            return MagickFormat.Png;
        }

        // GIF: "GIF87a" or "GIF89a"
        if (Matches(header, offset: 0, "GIF87a"u8) || Matches(header, offset: 0, "GIF89a"u8))
        {
            return MagickFormat.Gif;
        }

        // BMP: "BM"
        if (Matches(header, offset: 0, "BM"u8))
        {
            return MagickFormat.Bmp;
        }

        // WebP: RIFF container with a WEBP form type — "RIFF"...."WEBP"
        if (Matches(header, offset: 0, "RIFF"u8) && Matches(header, offset: 8, "WEBP"u8))
        {
            return MagickFormat.WebP;
        }

        // HEIC / HEIF: ISO BMFF container — "ftyp" at offset 4 with a known major brand
        if (Matches(header, offset: 4, "ftyp"u8) && IsHeifBrand(header))
        {
            return MagickFormat.Heic;
        }

        return null;
    }

    /// <summary>
    /// The length check comes first, so short input returns false instead of Slice throwing.
    /// </summary>
    private static bool Matches(ReadOnlySpan<byte> header, int offset, ReadOnlySpan<byte> signature)
        => header.Length >= offset + signature.Length &&
           header.Slice(offset, signature.Length).SequenceEqual(signature);

    private static bool IsHeifBrand(ReadOnlySpan<byte> header)
    {
        // The brand occupies bytes 8-11, so all 12 header bytes are required.
        if (header.Length < HeaderBytesNeeded)
        {
            return false;
        }
        
        var brand = header.Slice(start: 8, length: 4);
        return brand.SequenceEqual("heic"u8) ||
               brand.SequenceEqual("heix"u8) ||
               brand.SequenceEqual("heif"u8) ||
               brand.SequenceEqual("hevc"u8) ||
               brand.SequenceEqual("mif1"u8) ||
               brand.SequenceEqual("msf1"u8);
    }
}
