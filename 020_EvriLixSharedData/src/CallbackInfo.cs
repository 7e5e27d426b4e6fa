namespace EvriLix.Shared.Data;

/// <summary>
/// The keys of a sync callback that a later reply needs (connection, transfer and request), kept
/// after the callback itself has returned.
/// </summary>
public record CallbackInfo
{
    public required long ConnectionKey { get; init; }
    public required long TransferKey { get; init; }
    public required long RequestKey { get; init; }
    public required sbyte CorrelationVectorVersion { get; init; }
    public required byte[] CorrelationVector { get; init; }
    public string Path { get; init; }
    public FileId FileId { get; init; }
    public FileIdentityV4 Identity { get; init; }
}
