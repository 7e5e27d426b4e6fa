using System;
using EvriLix.Shared.Core.Helpers;

namespace EvriLix.Shared.Core;

public static class PathExtensions
{
    /// <inheritdoc cref="PathHelper.GetParentPath"/>
    public static string GetParentPath(this string path) => PathHelper.GetParentPath(path);

    /// <summary>
    /// True when <paramref name="path"/> is <paramref name="directoryPath"/> itself or lies below it.
    /// </summary>
    public static bool IsSubdirectoryOf(this string path, string directoryPath)
    {
        return string.Equals(path.TrimEnd('\\', '/'), directoryPath.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase)
               || PathHelper.IsChildOrDescendant(directoryPath, path);
    }

    /// <inheritdoc cref="PathHelper.IsDirectChild"/>
    public static bool IsDirectChild(this string path, string parentPath) => PathHelper.IsDirectChild(path, parentPath);
}
