/*
 * Updates locker data: one locker's thumbnail blob metadata, one locker's name, or tree nodes for
 * many lockers at once through a dictionary keyed by Locker.
 */
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.VaultManager;

public interface IItemUpdateService
{
    Task UpdateThumbnailBlobMetadata(Locker locker, ThumbnailMetadata thumbnailMetadata);

    Task UpdateTreeItems(Dictionary<Locker, IEnumerable<FileTreeNode>> lockerToTreeDictionary);

    Task UpdateLockerName(Locker lockerToUpdate, string newName);
}
