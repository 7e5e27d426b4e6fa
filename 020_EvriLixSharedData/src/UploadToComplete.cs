/*
 * Describes an upload to finish: its upload id, the locker Guid and the FileChunk array listing
 * its parts. All three are required and init-only.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

[SuppressMessage("Design", "CA1034:Nested types should not be visible")]
public class UploadToComplete
{
    public required string UploadId { get; init; }
    public required Guid LockerId { get; init; }
    public required FileChunk[] FileChunks { get; init; }
}
