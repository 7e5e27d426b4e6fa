/*
 * Converts between the serialized preview record and the legacy thumbnail form, writing the Guid
 * file id as a string and parsing it back, and carrying the checksum and image bytes unchanged.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Thumbnails;

internal static class Mapper
{
    public static FilePreview ToFilePreview(this LegacyFileThumbnail thumbnail)
        => new()
        {
            Checksum = thumbnail.Checksum,
            FileId = thumbnail.FileId.ToString(),
            Icon = thumbnail.ImageBytes,
        };

    public static LegacyFileThumbnail ToLegacyFileThumbnail(this FilePreview thumbnail)
        => new()
        {
            // ReSharper disable once RedundantSuppressNullableWarningExpression
            FileId = Guid.Parse(thumbnail.FileId!),
            // ReSharper disable once RedundantSuppressNullableWarningExpression
            Checksum = thumbnail.Checksum!,
            ImageBytes = thumbnail.Icon,
        };
}
