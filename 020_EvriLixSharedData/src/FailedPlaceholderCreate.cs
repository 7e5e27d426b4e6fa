namespace EvriLix.Shared.Data;

/// <summary>
/// A node whose placeholder could not be created, with the error.
/// </summary>
public record FailedPlaceholderCreate
{
    public required FileTreeNode Node { get; init; }
    public required Exception Result { get; init; }
}
