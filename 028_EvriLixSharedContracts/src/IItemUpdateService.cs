/*
 * Declares asynchronous updates to a locker's thumbnail metadata, its name, and tree items grouped
 * per locker.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IItemUpdateService
{
    Task UpdateThumbnailBlobMetadata(Locker locker, ThumbnailMetadata thumbnailMetadata);

    Task UpdateTreeItems(Dictionary<Locker, IEnumerable<FileTreeNode>> lockerToTreeDictionary);

    Task UpdateLockerName(Locker lockerToUpdate, string newName);
}
