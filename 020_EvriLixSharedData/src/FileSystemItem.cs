namespace EvriLix.Shared.Data;

/// <summary>
/// Generic description of a file/folder on a file system
/// </summary>
public readonly record struct FileSystemItem
{
    public required bool IsDirectory { get; init; }
    public required string Path { get; init; }

    /// <summary>
    /// Converts to the path alone, so IsDirectory is lost wherever the item is used as a string.
    /// </summary>
    public static implicit operator string(FileSystemItem item) => item.Path;
}
