namespace EvriLix.Shared.Data;

/// <summary>
/// A fetch-data callback turned into a download request: the file, the byte range it needs, and
/// the callback to answer with the data.
/// </summary>
public record FileDownloadOperationRequest
{
    public required CallbackInfo CallbackInfo { get; init; }
    public required long RequiredFileOffset { get; init; }
    public required long RequiredLength { get; init; }
    public required Guid FileId { get; init; }
    public required Guid LockerId { get; init; }
    public long Modtime { get; init; }
    public required string FileSystemPath { get; init; }
}
