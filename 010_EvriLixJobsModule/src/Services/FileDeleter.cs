/*
 * Deletes the cloud storage objects of the given file-tree files and logs what it deletes. Ids are
 * resolved through the file tree manager's node table, and only FileTreeFile nodes count. Each
 * file contributes its Url, plus its thumbnail's Url when thumbnail metadata exists, and
 * Guid.Empty values are dropped.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.Shared.Contracts.CloudStorage;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.JobsModule.Services
{
    internal class FileDeleter : IFileDeleter
    {
        private readonly IFileTreeManager _fileTreeManager;
        private readonly ICloudStorageService _cloudStorageService;
        private readonly ILogger<FileDeleter> _logger;

        public FileDeleter(
            IFileTreeManager fileTreeManager,
            ICloudStorageService cloudStorageService,
            ILogger<FileDeleter> logger)
        {
            _fileTreeManager = fileTreeManager;
            _cloudStorageService = cloudStorageService;
            _logger = logger;
        }

        public async Task DeleteFiles(Guid[] fileIds, CancellationToken cancellationToken = default)
        {
            // An id missing from the table, or one pointing at a non-file node, yields nothing.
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

            // Returning here skips both the logging and the storage call when nothing resolved to
            // an object id.
            if (cloudStorageIds.Length == 0)
            {
                return;
            }

            // The input ids are logged as given, including ones that matched no file, next to the
            // object ids actually sent for deletion.
            var formattedFileIds = string.Join(", ", fileIds);
            var formattedObjectIds = string.Join(", ", cloudStorageIds);
            _logger.LogInformation("File ids for deletion: ({FormattedFileIds})", formattedFileIds);
            _logger.LogInformation("Deleting object ids: ({FormattedObjectIds})", formattedObjectIds);

            await _cloudStorageService.DeleteFiles(cloudStorageIds, cancellationToken);
        }
    }
}
