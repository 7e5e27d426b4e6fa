namespace EvriLix.Shared.Data.Models.FileSystem;

/// <summary>
/// Represents a file system entry with its path and type information.
/// </summary>
/// <param name="Path">Full file system path to the file system item.</param>
/// <param name="IsDirectory">Whether the item represents a directory.</param>
public readonly record struct FileSystemItem
{
    /// <summary>
    /// Gets whether the item represents a directory.
    /// </summary>
    public required bool IsDirectory { get; init; }

    /// <summary>
    /// Full file system path to the file system item.
    /// </summary>
    public required string Path { get; init; }

    /// <summary>
    /// Provides an implicit conversion to a local path ID.
    /// </summary>
    /// <param name="item">The item to convert.</param>
    public static implicit operator string(FileSystemItem item) => item.Path;
}
