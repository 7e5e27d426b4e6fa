/*
 * Reads two FileAttributesEx bits. Having both Pinned and Unpinned means excluded, and pinned
 * needs Pinned without that pair. So Pinned alone is pinned, Pinned|Unpinned is only excluded, and
 * Unpinned alone is neither.
 */
namespace EvriLix.Shared.Data;

public static class FileAttributesExtensions
{
    public static bool IsExcluded(this FileAttributesEx attributes)
    {
        var excludedMask = FileAttributesEx.Pinned | FileAttributesEx.Unpinned;

        return (attributes & excludedMask) == excludedMask;
    }

    public static bool IsPinned(this FileAttributesEx attributes)
    {
        return attributes.HasFlag(FileAttributesEx.Pinned) && !attributes.IsExcluded();
    }
}
