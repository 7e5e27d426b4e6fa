/*
 * Handles thumbnail data per locker Guid: it deletes the blob metadata, or it applies a map from
 * Guid to ThumbnailMetadata to the tree.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.Thumbnails;

public interface IThumbnailMigrationTreeUpdater
{
    Task DeleteThumbnailBlobMetadata(Guid lockerId);

    Task UpdateTreeThumbnails(Guid lockerId, IReadOnlyDictionary<Guid, ThumbnailMetadata> metadata);
}
