namespace EvriLix.Shared.Data;

/// <summary>
/// The byte range that a fetch-data callback asks for: the required part, and an optional larger
/// part that may be sent with it.
/// </summary>
public sealed record FetchDataCallbackParameters
{
    public required long RequiredFileOffset;
    public required long RequiredLength;
    public long OptionalFileOffset;
    public long OptionalLength;
}
