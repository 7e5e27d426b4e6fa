namespace EvriLix.Shared.Data;

/// <summary>
/// The outcome of creating one node's placeholder: Exception is null when it was created, and Usn
/// is the journal position of the creation.
/// </summary>
public record PlaceholderCreationResultV4
{
    public required Node Node { get; init; }
    public Exception? Exception { get; init; }
    public Usn Usn { get; init; }
}
