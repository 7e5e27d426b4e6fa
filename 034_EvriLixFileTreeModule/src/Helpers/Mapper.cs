/*
 * Converts a LockerFile into a file-tree node stamped with the given locker ID. ToNode dispatches
 * on the item type: files go through ToFileNode, directories with a null or empty Path become
 * locker-root nodes whose Id is the locker ID, and other directories keep their own Id. Any other
 * item type throws ArgumentOutOfRangeException.
 */
using System;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule.Helpers;

internal static class Mapper
{
    public static FileTreeNode ToNode(LockerFile file, Guid lockerId)
    {
        return file.Type switch
        {
            LockerItemType.File      => ToFileNode(file, lockerId),
            LockerItemType.Directory => string.IsNullOrEmpty(file.Path)
                ? ToLockerDirectoryNode(file, lockerId)
                : ToDirectoryNode(file, lockerId),
            _ => throw new ArgumentOutOfRangeException(nameof(file))
        };
    }
    
    /// <summary>
    /// Reached only for directories whose Path is null or empty, and that Path is copied unchanged
    /// onto the node.
    /// </summary>
    private static FileTreeDirectory ToLockerDirectoryNode(LockerFile file, Guid lockerId)
    {
        return new FileTreeDirectory
        {
            // The file tree node's ID for a locker directory MUST be the same as the LockerId.
            Id        = lockerId,
            IsDeleted = file.IsDeleted,
            LockerId  = lockerId,
            ModTime   = file.ModTime,
            Path      = file.Path
        };
    }

    private static FileTreeDirectory ToDirectoryNode(LockerFile file, Guid lockerId)
    {
        return new FileTreeDirectory
        {
            Id        = file.Id,
            IsDeleted = file.IsDeleted,
            LockerId  = lockerId,
            ModTime   = file.ModTime,
            Path      = file.Path
        };
    }

    /// <summary>
    /// Public, so callers can map a file directly without ToNode's type switch; file.Type is not
    /// checked here.
    /// </summary>
    public static FileTreeFile ToFileNode(LockerFile file, Guid lockerId)
    {
        // Each required content field must be non-null, or ArgumentNullException is thrown before
        // any node is built.
        ArgumentNullException.ThrowIfNull(file.Checksum);
        ArgumentNullException.ThrowIfNull(file.IV);
        ArgumentNullException.ThrowIfNull(file.Key);
        ArgumentNullException.ThrowIfNull(file.Tag);
        // This check also guards the Url.Value read below.
        ArgumentNullException.ThrowIfNull(file.Url);

        return new FileTreeFile
        {
            IsDeleted         = file.IsDeleted,
            Checksum          = file.Checksum,
            Id                = file.Id,
            LockerId          = lockerId,
            IV                = file.IV,
            Key               = file.Key,
            ModTime           = file.ModTime,
            Size              = file.Size,
            Tag               = file.Tag,
            Url               = file.Url.Value,
            Path              = file.Path,
            ThumbnailMetadata = file.ThumbnailMetadata
        };
    }
}
