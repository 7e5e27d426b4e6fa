/*
 * Pairs an upload id with the FileChunk array that describes the parts of that upload.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

[SuppressMessage("Design", "CA1034:Nested types should not be visible")]
public class FileUploadUrls
{
    public required string UploadId { get; init; }
    public required FileChunk[] FileParts { get; init; }
}
