/*
 * Turns file-tree ids into the cloud storage object ids behind them and asks the storage service
 * to delete those objects. Each id is looked up in the file tree manager's node table, and unknown
 * ids and nodes that aren't FileTreeFile are skipped. Each file left adds its Url and, when it has
 * thumbnail metadata, the thumbnail's Url.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.JobsModule.Contracts;
using EvriLix.Shared.Contracts.CloudStorage;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.JobsModule.Services
{
    internal class CloudStorageFileDeleteService : ICloudStorageFileDeleteService
    {
        private readonly IFileTreeManager _fileTreeManager;
        private readonly ICloudStorageService _cloudStorageService;

        public CloudStorageFileDeleteService(
            IFileTreeManager fileTreeManager,
            ICloudStorageService cloudStorageService)
        {
            _fileTreeManager = fileTreeManager;
            _cloudStorageService = cloudStorageService;
        }

        public async Task DeleteFiles(IEnumerable<Guid> fileIds, CancellationToken cancellationToken = default)
        {
            // A missing thumbnail becomes Guid.Empty so the filter further down can drop it, along
            // with an empty file Url.
            var cloudStorageIds = fileIds
                .Select(i => (exists: _fileTreeManager.FileTreeNodes.TryGetValue(i, out var node), node))
                .Where(t => t.exists)
                .Select(t => t.node)
                .OfType<FileTreeFile>()
                .SelectMany(
                    n => new[]
                    {
                        n.Url,
                        n.ThumbnailMetadata?.Url ?? Guid.Empty
                    })
                .Where(g => g != Guid.Empty)
                .ToArray();

            // When no id resolved to an object id, the storage service is not called at all.
            if (cloudStorageIds.Length == 0)
            {
                return;
            }

            await _cloudStorageService.DeleteFiles(cloudStorageIds, cancellationToken);
        }
    }
}
