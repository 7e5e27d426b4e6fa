using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Updates or removes thumbnail metadata within talleto.
/// </summary>
public interface IThumbnailMigrationTreeUpdater
{
    Task DeleteThumbnailBlobMetadata(Guid lockerId);

    Task UpdateTreeThumbnails(Guid lockerId, IReadOnlyDictionary<Guid, ThumbnailMetadata> metadata);
}
