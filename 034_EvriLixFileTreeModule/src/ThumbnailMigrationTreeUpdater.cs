/*
 * Applies thumbnail metadata changes to one locker's file tree nodes while holding the shared tree
 * update synchronizer, so these writes do not interleave with other code that holds it. Both
 * methods look the locker up by id, where First throws if no locker matches, and pass the result
 * to the item update service.
 */
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal sealed class ThumbnailMigrationTreeUpdater(
    TreeUpdateSynchronizer treeUpdateSynchronizer,
    ILockersRepository lockersRepository,
    IItemUpdateService itemUpdateService
        ) : IThumbnailMigrationTreeUpdater
{
    private readonly TreeUpdateSynchronizer _treeUpdateSynchronizer = treeUpdateSynchronizer;
    private readonly ILockersRepository _lockersRepository = lockersRepository;
    private readonly IItemUpdateService _itemUpdateService = itemUpdateService;

    public async Task UpdateTreeThumbnails(Guid lockerId, IReadOnlyDictionary<Guid, ThumbnailMetadata> metadata)
    {
        await _treeUpdateSynchronizer.WaitAsync();

        try
        {
            var locker = (await _lockersRepository.GetLockers()).First(x => x.Id == lockerId);
            var nodes = locker.Files.Select(f =>
            {
                // Every file of the locker is sent, and only files with an entry in metadata get
                // it set. For example, 3 files with entries for 2 of them give 3 nodes, 2 of which
                // carry the new metadata.
                if (!metadata.TryGetValue(f.Id, out var thumbnailMetadata))
                {
                    return f.ToNode(lockerId);
                }
                return f.ToFileNode(lockerId) with { ThumbnailMetadata = thumbnailMetadata };
            })
            .ToArray();

            var nodesToNotify = new Dictionary<Locker, IEnumerable<FileTreeNode>>
            {
                [locker] = nodes
            };

            await _itemUpdateService.UpdateTreeItems(nodesToNotify);
        }
        finally
        {
            // Released in finally, so a missing locker or a failed update does not leave the
            // synchronizer held.
            _treeUpdateSynchronizer.Release();
        }
    }

    public async Task DeleteThumbnailBlobMetadata(Guid lockerId)
    {
        await _treeUpdateSynchronizer.WaitAsync();

        try
        {
            var locker = (await _lockersRepository.GetLockers()).First(x => x.Id == lockerId);
            // Null is passed as the blob metadata for the whole locker.
            await _itemUpdateService.UpdateThumbnailBlobMetadata(locker, null);
        }
        finally
        {
            _treeUpdateSynchronizer.Release();
        }
    }
}
