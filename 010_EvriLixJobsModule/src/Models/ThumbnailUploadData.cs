/*
 * Holds a thumbnail's upload state and encryption values; the thumbnail counts as generated once
 * it has an upload id and a non-empty encrypted chunk, and as uploaded once an object id is set.
 */
using EvriLix.Shared.Data;
using System;
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.JobsModule.Models;

public class ThumbnailUploadData
{
    [MemberNotNullWhen(true, nameof(UploadId), nameof(Chunk))]
    public bool IsThumbnailGenerated => UploadId != null && Chunk is { EncryptedBuffer.Length: > 0 };
    public bool IsThumbnailUploaded => ObjectId != null;

    public string? UploadId { get; set; }
    public FileChunk? Chunk { get; set; }

    public byte[]? IV { get; set; }
    public byte[]? Key { get; set; }
    public byte[]? Tag { get; set; }
    public Guid? ObjectId { get; set; }
    public Guid? FormerObjectId { get; set; }

    public void SetEncryptedBuffer(byte[] buffer)
    {
        // Chunk must be assigned first; otherwise both setters throw ArgumentNullException.
        ArgumentNullException.ThrowIfNull(Chunk, nameof(Chunk));

        Chunk.EncryptedBuffer = buffer;
    }

    public void SetETag(string eTag)
    {
        ArgumentNullException.ThrowIfNull(Chunk, nameof(Chunk));

        Chunk.ETag = eTag;
    }
}
