using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.CloudFilter;

/// <summary>
/// Decides whether a file's local content may be freed. It answers true only when at least one
/// cloud storage service reports content for the file's current revision.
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
        // The services are queried in order, and the loop stops at the first one that lists any
        // conversation. With no services at all, the answer is false.
        var cloudStorageServices = _cloudStorageService.GetAllCloudStorageServicesV4();

        foreach (var cloudStorageService in cloudStorageServices)
        {
            var conversationIdsForFile = await cloudStorageService.ListConversations(
                node.NodeId.Value,
                node.CurrentRevisionId
            );
            if (conversationIdsForFile.Length > 0) return true;
        }

        return false;
    }
}
