/*
 * Extension methods that turn a LockerFile into a FileTreeNode. ToNode chooses the node kind from
 * the item type and path, and ToFileNode enforces that file items have all content fields set.
 */
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal static class Mapper
{
    public static FileTreeNode ToNode(this LockerFile file, Guid lockerId)
    {
        // A directory with a null or empty path is treated as the locker root and takes the locker
        // id as its own id. Any type other than Directory or File throws.
        return file.Type switch
        {
            LockerItemType.Directory => string.IsNullOrEmpty(file.Path) ?
                ToLockerDirectoryNode(file, lockerId) :
                ToDirectoryNode(file, lockerId),
            LockerItemType.File => ToFileNode(file, lockerId),
            _ => throw new ArgumentOutOfRangeException(nameof(file)),
        };
    }

    private static FileTreeDirectory ToLockerDirectoryNode(LockerFile file, Guid lockerId)
    {
        return new FileTreeDirectory
        {
            Id = lockerId,
            IsDeleted = file.IsDeleted,
            LockerId = lockerId,
            ModTime = file.ModTime,
            Path = file.Path,
        };
    }

    private static FileTreeDirectory ToDirectoryNode(LockerFile file, Guid lockerId)
    {
        return new FileTreeDirectory
        {
            Id = file.Id,
            IsDeleted = file.IsDeleted,
            LockerId = lockerId,
            ModTime = file.ModTime,
            Path = file.Path,
        };
    }

    public static FileTreeFile ToFileNode(this LockerFile file, Guid lockerId)
    {
        // Throws ArgumentNullException if any of Checksum, IV, Key, Tag or Url is null.
        // ThumbnailMetadata is copied without a check.
        ArgumentNullException.ThrowIfNull(file.Checksum);
        ArgumentNullException.ThrowIfNull(file.IV);
        ArgumentNullException.ThrowIfNull(file.Key);
        ArgumentNullException.ThrowIfNull(file.Tag);
        ArgumentNullException.ThrowIfNull(file.Url);

        return new FileTreeFile
        {
            IsDeleted = file.IsDeleted,
            Checksum = file.Checksum,
            Id = file.Id,
            LockerId = lockerId,
            IV = file.IV,
            Key = file.Key,
            ModTime = file.ModTime,
            Size = file.Size,
            Tag = file.Tag,
            Url = file.Url.Value,
            Path = file.Path,
            ThumbnailMetadata = file.ThumbnailMetadata,
        };
    }
}
