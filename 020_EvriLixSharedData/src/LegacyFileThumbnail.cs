/*
 * Thumbnail image bytes for a file id, together with their checksum.
 */
namespace EvriLix.Shared.Data;

public class LegacyFileThumbnail
{
    public required Guid FileId { get; init; }
    public required byte[] ImageBytes { get; init; }
    public required string Checksum { get; init; }
}
