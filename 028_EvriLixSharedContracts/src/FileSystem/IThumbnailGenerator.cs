namespace EvriLix.Shared.Contracts.FileSystem;

/// <summary>
/// Generates a thumbnail for a given file using the same pipeline Explorer uses to display thumbnails.
/// </summary>
public interface IThumbnailGenerator
{
    /// <summary>
    /// Returns null when no thumbnail can be made.
    /// </summary>
    Task<byte[]?> RetrieveThumbnail(string path);
}
