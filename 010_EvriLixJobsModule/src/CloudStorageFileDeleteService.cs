/*
 * Resolves file ids through the in-memory file tree into the cloud storage object ids of each file
 * and its thumbnail, then deletes them with one call to the cloud storage service.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal class CloudStorageFileDeleteService : ICloudStorageFileDeleteService {
    private readonly IFileTreeManager _fileTreeManager;
    private readonly ICloudStorageService _cloudStorageService;

    public CloudStorageFileDeleteService(
        IFileTreeManager fileTreeManager,
        ICloudStorageService cloudStorageService) {
        _fileTreeManager = fileTreeManager;
        _cloudStorageService = cloudStorageService;
    }

    public async Task DeleteFiles(
        IEnumerable<Guid> fileIds,
        CancellationToken cancellationToken = default) {
        // Unknown ids and folder nodes drop out, and a missing thumbnail yields Guid.Empty, which
        // is filtered away. Two files where only one has a thumbnail give three ids.
        var objectIdsToDelete = fileIds
            .Select(i => (Exists: _fileTreeManager.FileTreeNodes.TryGetValue(i, out var node), Node: node))
            .Where(t => t.Exists)
            .Select(t => t.Node)
            .OfType<FileTreeFile>()
            .SelectMany(n => new[] { n.Url, n.ThumbnailMetadata?.Url ?? Guid.Empty })
            .Where(g => g != Guid.Empty)
            .ToArray();

        // When nothing resolves, no remote call is made.
        if (objectIdsToDelete.Length == 0) return;
        await _cloudStorageService.DeleteFiles(objectIdsToDelete, cancellationToken);
    }
}
