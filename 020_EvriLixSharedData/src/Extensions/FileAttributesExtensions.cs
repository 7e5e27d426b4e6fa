using EvriLix.Shared.Data.Enums.FileSystem;

namespace EvriLix.Shared.Data.Extensions;

/// <summary>
/// Contains extension methods for implementing FileAttribute states.
/// </summary>
public static class FileAttributesExtensions
{
    /// <summary>
    /// Checks whether a file has any excluded states.
    /// </summary>
    public static bool IsExcluded(this FileAttributesEx attributes)
    {
        // A file is excluded only when both pin flags are set at once.
        var excludedFlags = FileAttributesEx.Pinned | FileAttributesEx.Unpinned;
        // Both bits must be present; Pinned alone or Unpinned alone is not excluded.
        return (attributes & excludedFlags) == excludedFlags;
    }

    /// <summary>
    /// Determines whether a file or directory is set to be always kept on the device.
    /// </summary>
    public static bool IsPinned(this FileAttributesEx attributes)
    {
        // The Pinned bit alone is not enough; the Pinned plus Unpinned pair means excluded, not
        // pinned.
        return (attributes & FileAttributesEx.Pinned) != 0 && !IsExcluded(attributes);
    }
}
