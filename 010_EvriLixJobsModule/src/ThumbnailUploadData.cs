/*
 * Carries one thumbnail's upload state: the upload id, the chunk, the cryptographic material and
 * the object ids. IsThumbnailGenerated needs an upload id and a chunk with a non-empty encrypted
 * buffer; IsThumbnailUploaded needs only ObjectId.
 */
using EvriLix.Shared.Data;
using System;
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.JobsModule;

public class ThumbnailUploadData
{
    [MemberNotNullWhen(true, nameof(UploadId), nameof(Chunk), nameof(UploadId))]
    public bool IsThumbnailGenerated => UploadId is not null && Chunk is not null && Chunk?.EncryptedBuffer.Length > 0;

    public bool IsThumbnailUploaded => ObjectId.HasValue;

    public string UploadId { get; set; }

    public FileChunk Chunk { get; set; }

    public byte[] IV { get; set; }

    public byte[] Key { get; set; }

    public byte[] Tag { get; set; }

    public Guid? ObjectId { get; set; }

    public Guid? FormerObjectId { get; set; }

    public void SetEncryptedBuffer(byte[] buffer)
    {
        // Throws instead of creating a chunk, so callers assign Chunk before setting its buffer.
        ArgumentNullException.ThrowIfNull(Chunk, nameof(Chunk));

        Chunk.EncryptedBuffer = buffer;
    }

    public void SetETag(string eTag)
    {
        ArgumentNullException.ThrowIfNull(Chunk, nameof(Chunk));

        Chunk.ETag = eTag;
    }
}
