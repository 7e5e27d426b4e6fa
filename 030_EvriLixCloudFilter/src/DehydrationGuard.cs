using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.CloudFilter;

/// <summary>
/// Decides whether a file's local content may be freed. It answers true only when the cloud
/// storage reports the object that holds the file's current content.
/// </summary>
class DehydrationGuard(
    IFileTreeManager fileTreeManager,
    ICloudStorageService cloudStorageService,
    IExceptionHandler<DehydrationGuard> exceptionHandler
) : IDehydrationGuard
{
    private readonly IFileTreeManager _fileTreeManager = fileTreeManager;
    private readonly ICloudStorageService _cloudStorageService = cloudStorageService;
    private readonly IExceptionHandler<DehydrationGuard> _exceptionHandler = exceptionHandler;

    /// <summary>
    /// Never throws. Any failure, such as an unknown id, a node that is not a file, or a storage
    /// error, is reported to the exception handler and gives false, so dehydration is refused. The
    /// journalId parameter is not read here.
    /// </summary>
    public async Task<bool> CanDehydrate(Guid fileId, Guid journalId)
    {
        try
        {
            if (!_fileTreeManager.FileTreeNodes.TryGetValue(fileId, out var node))
            {
                throw new DehydrationFailureException($"File tree does not contain file with id `{fileId}`");
            }

            // A node that is not a FileTreeFile throws InvalidCastException here, and the catch
            // below turns that into false.
            var file = (FileTreeFile)node;

            return await DoesCloudStorageContentExist(file);
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Error when checking if file can be dehydrated", true);
            return false;
        }
    }

    private async Task<bool> DoesCloudStorageContentExist(FileTreeFile node)
    {
        // The file's current content is stored under its Url as the object id; the storage lists
        // back the ids among those asked for that it holds. With no such object, the answer is
        // false.
        await foreach (var objectId in _cloudStorageService.GetObjects([node.Url]))
        {
            if (objectId == node.Url) return true;
        }

        return false;
    }
}
