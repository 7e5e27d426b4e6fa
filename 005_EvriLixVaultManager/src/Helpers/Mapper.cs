/*
 * Converts between decrypted locker data, backend item responses and the vault's domain models.
 * ToLocker assembles a Locker from a decrypted definition, a file tree and three raw vault items,
 * mapping each tree entry through ToLockerFile and the icons through ToThumbnailMetadata. In the
 * other direction, ToDecryptedLockerFile rebuilds serializable entries from LockerFile or
 * FileTreeNode values and clears the crypto fields of directories. Backend items, with or without
 * values, become VaultItem records whose API ItemType is translated to a VaultItemType.
 */
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;
using EvriLix.VaultManager.Models.Get;
using EvriLix.VaultManager.Models.Get.WithoutValues;
using EvriLix.VaultManager.Models.Values;

namespace EvriLix.VaultManager.Helpers;

internal static class Mapper
{
    public static Locker ToLocker(
        DecryptedLockerDefinition definition,
        VaultItem definitionItem,
        VaultItem rawTreeItem,
        DecryptedLockerFileTree fileTree,
        VaultItem requestFolderItem
    )
    {
        // Every tree entry is mapped with no filter, so entries marked deleted stay in Files.
        // LockerVersion keeps only the major part of ConfigVersion, so "2.1" gives 2, and new
        // Version throws if the string is not a valid version such as a single "2".
        var locker = new Locker
        {
            Id = definition.Guid,
            Name = definition.LockerName,
            Files = fileTree.Tree
                .Select(i => i.ToLockerFile())
                .ToArray(),
            TreeItem = rawTreeItem,
            ThumbnailsMetadata = fileTree.Icons?.ToThumbnailMetadata(),
            FileTreeVersion = fileTree.Version,
            LockerVersion = new Version(definition.ConfigVersion).Major,
            DefinitionItem = definitionItem,
            RequestFolderItem = requestFolderItem,
        };

        return locker;
    }

    /// <summary>
    /// An empty or null Url string becomes a null Guid; any other text goes through Guid.Parse,
    /// which throws if it is malformed. The thumbnail goes through ToThumbnailMetadata, so a
    /// thumbnail without a URL is dropped.
    /// </summary>
    public static LockerFile ToLockerFile(this DecryptedLockerFile decryptedLockerFile)
    {
        var file = new LockerFile
        {
            Checksum = decryptedLockerFile.Checksum,
            Id = decryptedLockerFile.Id,
            IsDeleted = decryptedLockerFile.IsDeleted,
            IV = decryptedLockerFile.IV,
            Key = decryptedLockerFile.Key,
            ModTime = decryptedLockerFile.ModTime,
            Path = decryptedLockerFile.Path,
            Size = decryptedLockerFile.Size,
            Tag = decryptedLockerFile.Tag,
            Type = decryptedLockerFile.Type,
            Url = string.IsNullOrEmpty(decryptedLockerFile.Url) ? null : Guid.Parse(decryptedLockerFile.Url),
            ThumbnailMetadata = ToThumbnailMetadata(decryptedLockerFile.Thumbnail),
        };

        return file;
    }

    /// <summary>
    /// Returns null both when there is no thumbnail and when its Url is null or empty, so any
    /// returned metadata always holds a parsed Guid.
    /// </summary>
    public static ThumbnailMetadata? ToThumbnailMetadata(this TreeFileThumbnail icons)
    {
        if (icons is null)
        {
            return null;
        }

        if (string.IsNullOrEmpty(icons.Url))
        {
            return null;
        }

        return new ThumbnailMetadata
        {
            IV = icons.IV,
            Key = icons.Key,
            Tag = icons.Tag,
            Url = Guid.Parse(icons.Url),
        };
    }

    /// <summary>
    /// Inverse of ToThumbnailMetadata; the Guid is written back in its default hyphenated string
    /// form.
    /// </summary>
    public static TreeFileThumbnail? ToTreeFileThumbnail(this ThumbnailMetadata icons)
    {
        if (icons is null)
        {
            return null;
        }

        return new TreeFileThumbnail
        {
            IV = icons.IV,
            Key = icons.Key,
            Tag = icons.Tag,
            Url = icons.Url.ToString(),
        };
    }

    /// <summary>
    /// Key-hierarchy fields come from the optional ItemKey, so when it is null both
    /// EncryptedPrivateKey and ParentId end up null. Type goes through ResolveItemType, which
    /// throws for types with no mapping such as Group.
    /// </summary>
    public static VaultItem ToVaultItem(this BackendItemWithSecrets vaultItem)
    {
        return new VaultItem
        {
            EncryptedPrivateKey = vaultItem.ItemKey?.EncryptedItemPrivateKey,
            EncryptedValueKey = vaultItem.EncryptedValueKey,
            Id = vaultItem.Id,
            ParentId = vaultItem.ItemKey?.FolderId,
            PublicKey = vaultItem.PublicKey,
            Value = vaultItem.Value,
            ValueSignature = vaultItem.ValueSecretSignature,
            ValueVersion = vaultItem.ValueVersion,
            Version = vaultItem.Version,
            EditorSignature = vaultItem.SecretEditorSignature,
            Type = ResolveItemType(vaultItem.Type),
        };
    }

    /// <summary>
    /// Same mapping as ToVaultItem but leaves out the value and signature fields.
    /// </summary>
    public static VaultItemWithoutValue ToVaultItemWithoutValue(this BackendItemWithoutValue vaultItem)
    {
        return new VaultItemWithoutValue
        {
            EncryptedPrivateKey = vaultItem.ItemKey?.EncryptedItemPrivateKey,
            EncryptedValueKey = vaultItem.EncryptedValueKey,
            Id = vaultItem.Id,
            ParentId = vaultItem.ItemKey?.FolderId,
            PublicKey = vaultItem.PublicKey,
            ValueVersion = vaultItem.ValueVersion,
            Version = vaultItem.Version,
            Type = ResolveItemType(vaultItem.Type),
        };
    }

    /// <summary>
    /// Directories get null crypto fields and size 0 whatever the LockerFile holds, so only files
    /// keep checksum, key, IV, tag and URL. A file whose nullable Url has no value yields an empty
    /// string. Any LockerItemType other than Directory or File throws ArgumentOutOfRangeException.
    /// </summary>
    public static DecryptedLockerFile ToDecryptedLockerFile(this LockerFile file)
    {
        return file.Type switch
        {
            LockerItemType.Directory => new DecryptedLockerFile
            {
                Id = file.Id,
                Checksum = null,
                IV = null,
                Key = null,
                Tag = null,
                Url = null,
                Size = 0,
                ModTime = file.ModTime,
                IsDeleted = file.IsDeleted,
                Path = file.Path,
                Type = LockerItemType.Directory,
            },
            LockerItemType.File => new DecryptedLockerFile
            {
                Id = file.Id,
                Checksum = file.Checksum,
                IsDeleted = file.IsDeleted,
                IV = file.IV,
                Key = file.Key,
                ModTime = file.ModTime,
                Path = file.Path,
                Size = file.Size,
                Tag = file.Tag,
                Type = LockerItemType.File,
                Url = file.Url.ToString(),
                Thumbnail = file.ThumbnailMetadata.ToTreeFileThumbnail(),
            },
            _ => throw new ArgumentOutOfRangeException(nameof(file)),
        };
    }

    /// <summary>
    /// Matches on the concrete node subclass and produces the same shape as the LockerFile
    /// overload; any subclass other than FileTreeFile or FileTreeDirectory throws.
    /// </summary>
    public static DecryptedLockerFile ToDecryptedLockerFile(this FileTreeNode node)
    {
        return node switch
        {
            FileTreeFile file => new DecryptedLockerFile
            {
                Id = file.Id,
                Checksum = file.Checksum,
                IsDeleted = file.IsDeleted,
                IV = file.IV,
                Key = file.Key,
                ModTime = file.ModTime,
                Path = file.Path,
                Size = file.Size,
                Tag = file.Tag,
                Type = LockerItemType.File,
                Url = file.Url.ToString(),
                Thumbnail = file.ThumbnailMetadata.ToTreeFileThumbnail(),
            },
            FileTreeDirectory directory => new DecryptedLockerFile
            {
                Id = directory.Id,
                Checksum = null,
                IV = null,
                Key = null,
                Tag = null,
                Url = null,
                Size = 0,
                ModTime = directory.ModTime,
                IsDeleted = directory.IsDeleted,
                Path = directory.Path,
                Type = LockerItemType.Directory,
            },
            _ => throw new ArgumentOutOfRangeException(
                nameof(node),
                "The subclass of FileTreeNode was not recognized."
            ),
        };
    }

    /// <summary>
    /// Only four API types are mapped, Folder to locker properties, Item to file tree, Option to
    /// options and RequestFolder to request-file properties; Group and any other value throw
    /// NotImplementedException.
    /// </summary>
    private static VaultItemType ResolveItemType(ItemType type)
    {
        return type switch
        {
            ItemType.Folder => VaultItemType.LockerProperties,
            ItemType.Item => VaultItemType.FileTree,
            ItemType.Option => VaultItemType.Options,
            ItemType.RequestFolder => VaultItemType.RequestFilesProperties,
            _ => throw new NotImplementedException($"The mapper misses an implementation to convert from the `{type}` type."),
        };
    }
}
