/*
 * Pairs an upload ID with a FileChunk array; both must be set in the initializer.
 */
using EvriLix.Shared.Data.Models.Jobs;

namespace EvriLix.Shared.Data.Models.CloudStorage;

public class FileUploadUrls
{
    public required string UploadId { get; init; }
    public required FileChunk[] FileParts { get; init; }
}
