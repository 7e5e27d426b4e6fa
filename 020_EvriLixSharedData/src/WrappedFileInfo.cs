using System.IO;

namespace EvriLix.Shared.Data;

/// <summary>
/// A testable snapshot of <see cref="FileSystemInfo"/> (the common base of
/// <see cref="FileInfo"/> and <see cref="DirectoryInfo"/>): callers read these
/// properties instead of the concrete framework types, so tests can construct
/// file metadata without touching the filesystem.
/// </summary>
public abstract record WrappedFileInfo
{
    public abstract bool Exists { get; }

    public abstract FileAttributes Attributes { get; }

    /// <summary>
    /// Null when the entry is not a link.
    /// </summary>
    public abstract string? LinkTarget { get; }
}
