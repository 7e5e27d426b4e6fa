using System;

namespace EvriLix.FileTreeModule.Constants;

/// <summary>
/// Shared constants for building the file tree.
/// </summary>
internal static class FileTreeConstants
{
    // Artificial file ID given to locker folders that don't have previously set.
    public static readonly Guid ROOT_ID = Guid.Empty;
}
