using System;

namespace EvriLix.Shared.Core.Helpers;

/// <summary>
/// Path relations worked out on the text alone (no disk access), with '\' and '/' both as separators and case
/// ignored, as on Windows.
/// </summary>
public static class PathHelper
{
    private static readonly char[] Separators = ['\\', '/'];

    /// <summary>
    /// The path without its last segment; empty for a path of one segment.
    /// </summary>
    public static string GetParentPath(string path)
    {
        var trimmed = path.TrimEnd(Separators);
        var lastSeparator = trimmed.LastIndexOfAny(Separators);
        return lastSeparator < 0 ? string.Empty : trimmed[..lastSeparator];
    }

    /// <summary>
    /// True when <paramref name="path"/> lies anywhere below <paramref name="parentPath"/> (not the same path).
    /// </summary>
    public static bool IsChildOrDescendant(string parentPath, string path)
    {
        var parent = parentPath.TrimEnd(Separators);
        return path.Length > parent.Length + 1
               && path.StartsWith(parent, StringComparison.OrdinalIgnoreCase)
               && Array.IndexOf(Separators, path[parent.Length]) >= 0;
    }

    /// <summary>
    /// True when <paramref name="path"/> stands directly in <paramref name="parentPath"/>.
    /// </summary>
    public static bool IsDirectChild(string path, string parentPath)
    {
        return IsChildOrDescendant(parentPath, path)
               && string.Equals(GetParentPath(path), parentPath.TrimEnd(Separators), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The path of <paramref name="filePath"/> below <paramref name="rootPath"/>; empty when it is the root itself.
    /// </summary>
    public static string GetFilePathInRootDirectory(string rootPath, string filePath)
    {
        var root = rootPath.TrimEnd(Separators);
        return filePath.Length > root.Length + 1 ? filePath[(root.Length + 1)..] : string.Empty;
    }

    /// <summary>
    /// The cloud path that a file of an upload goes to: <paramref name="cloudPath"/> itself when the upload is that one
    /// file, else its path below <paramref name="uploadPath"/> joined onto <paramref name="cloudPath"/> with '/'.
    /// </summary>
    public static string GetFileUploadPath(string uploadPath, string filePath, string cloudPath)
    {
        var relativePath = GetFilePathInRootDirectory(uploadPath, filePath);
        return relativePath.Length == 0 ? cloudPath : cloudPath.TrimEnd('/') + "/" + relativePath.Replace('\\', '/');
    }
}
