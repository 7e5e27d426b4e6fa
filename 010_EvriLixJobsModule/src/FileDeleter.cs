/*
 * Deletes the cloud storage objects behind a set of file tree ids. Each id is resolved through the
 * file tree, and every file contributes its content object and any thumbnail object. The collected
 * object ids are logged and sent to the cloud storage service in a single delete call.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal class FileDeleter : IFileDeleter {
    private readonly IFileTreeManager _fileTreeManager;
    private readonly ICloudStorageService _cloudStorageService;
    private readonly ILogger<FileDeleter> _logger;

    public FileDeleter(IFileTreeManager fileTreeManager,
        ICloudStorageService cloudStorageService,
        ILogger<FileDeleter> logger) {
        _fileTreeManager = fileTreeManager;
        _cloudStorageService = cloudStorageService;
        _logger = logger;
    }

    public async Task DeleteFiles(
       Guid[] fileIds,
       CancellationToken cancellationToken = default) {
        // Ids missing from the tree or naming folders are skipped. Guid.Empty stands for a file
        // without a thumbnail and is filtered out, so the array holds at most twice as many ids as
        // fileIds.
        var objectIdsToDelete = fileIds
            .Select(i => (Exists: _fileTreeManager.FileTreeNodes.TryGetValue(i, out var node), Node: node))
            .Where(t => t.Exists)
            .Select(t => t.Node)
            .OfType<FileTreeFile>()
            .SelectMany(n => new[] { n.Url, n.ThumbnailMetadata?.Url ?? Guid.Empty })
            .Where(g => g != Guid.Empty).ToArray();

        // The early return comes before the logging, so nothing is logged when no id resolves to a
        // file.
        if (objectIdsToDelete.Length == 0) return;
        var objectIdsString = string.Join(", ", objectIdsToDelete);
        var fileIdsString = string.Join(", ", fileIds);
        _logger.LogInformation("File ids for deletion: ({FormattedFileIds})", fileIdsString);
        _logger.LogInformation("Deleting object ids: ({FormattedObjectIds})", objectIdsString);
        await _cloudStorageService.DeleteFiles(objectIdsToDelete, cancellationToken);
    }
}
