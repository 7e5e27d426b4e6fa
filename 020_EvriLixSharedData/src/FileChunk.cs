/*
 * One numbered part of a transfer: its URL, its encrypted bytes, its ETag once set, and an
 * uploaded-byte count starting at 0.
 */
using R3;

namespace EvriLix.Shared.Data;

public class FileChunk
{
    public required string Url { get; init; }
    public required int PartNumber { get; init; }
    public byte[] EncryptedBuffer { get; set; } = [];
    public string? ETag { get; set; }
    public BehaviorSubject<long> UploadedBytes { get; } = new(0);
}
