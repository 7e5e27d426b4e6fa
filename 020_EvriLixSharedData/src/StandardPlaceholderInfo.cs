namespace EvriLix.Shared.Data;

/// <summary>
/// The basic placeholder state with the sizes that the standard info adds: the data on disk, the
/// part validated against the cloud, and the part modified locally since.
/// </summary>
public class StandardPlaceholderInfo<T> : BasicPlaceholderInfo<T>
{
    public required long OnDiskDataSize { get; init; }
    public required long ValidatedDataSize { get; init; }
    public required long ModifiedDataSize { get; init; }
    public required long PropertiesSize { get; init; }
}
