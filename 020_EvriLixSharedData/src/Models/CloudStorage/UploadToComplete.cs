/*
 * Holds an upload ID, a locker GUID and a FileChunk array, all required and init-only.
 */
using System;
using EvriLix.Shared.Data.Models.Jobs;

namespace EvriLix.Shared.Data.Models.CloudStorage;

public class UploadToComplete
{
    public required string UploadId { get; init; }
    public required Guid LockerId { get; init; }
    public required FileChunk[] FileChunks { get; init; }
}
