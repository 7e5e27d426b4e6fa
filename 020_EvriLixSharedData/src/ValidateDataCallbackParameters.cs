namespace EvriLix.Shared.Data;

/// <summary>
/// The byte range that a validate-data callback asks to be confirmed.
/// </summary>
public sealed record ValidateDataCallbackParameters
{
    public required long RequiredFileOffset;
    public required long RequiredLength;
}
