/*
 * Decides whether a file can be dehydrated by checking that every block hash the local file tree
 * records for it also exists in cloud storage. It looks up the file node, asks the cloud for that
 * one file's content structure, and compares the two as hash sets. Any exception, including a
 * missing or non-file node, is handled and yields false.
 */
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.CloudStorage;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.CloudFilter.Services;

/// <summary>
/// Basic implementation of dehydration guard
/// </summary>
internal class DehydrationGuard : IDehydrationGuard
{
    private readonly IFileTreeManager _fileTreeManager;
    private readonly ICloudStorageService _cloudStorageService;
    private readonly IExceptionHandler<DehydrationGuard> _exceptionHandler;

    public DehydrationGuard(
        IFileTreeManager fileTreeManager,
        ICloudStorageService cloudStorageService,
        IExceptionHandler<DehydrationGuard> exceptionHandler
    )
    {
        _fileTreeManager = fileTreeManager;
        _cloudStorageService = cloudStorageService;
        _exceptionHandler = exceptionHandler;
    }

    /// <inheritdoc />
    public async Task<bool> CanDehydrate(Guid fileId, Guid journalId)
    {
        try
        {
            if (!_fileTreeManager.FileTreeNodes.TryGetValue(fileId, out var node))
            {
                throw new DehydrationFailureException($"File tree does not contain file with id `{fileId}`");
            }

            // A node that is not a FileTreeFile makes this cast throw, which the catch turns into
            // false.
            var fileNode = (FileTreeFile) node;
            return await DoesCloudStorageContentExist(fileNode);
        }
        catch (Exception ex)
        {
            // Failure is reported and treated as "do not dehydrate".
            _exceptionHandler.HandleAsError(ex, "Error when checking if file can be dehydrated");
            return false;
        }
    }

    /// <summary>
    /// Compare hashes locally and in the cloud storage
    /// </summary>
    /// <param name="node">A node which represents a file</param>
    /// <returns>True if all hashes exist in the cloud, false otherwise</returns>
    private async Task<bool> DoesCloudStorageContentExist(FileTreeFile node)
    {
        var cloudStructure = await _cloudStorageService.FilesContentStructure([node.EvriLixId]);
        var node_ = node;
        // Single throws unless the cloud returns exactly one entry for this id.
        var filePartsOnServer = cloudStructure.Single(_ => _.Key == node_.EvriLixId).Value.ToHashSet();
        // Hashes of all content entries are flattened into one set, so duplicates collapse.
        var filePartsInFileTree = node.ContentHashes.SelectMany(_ => _.FileBlocksHashes).ToHashSet();

        // Local {a,b} against server {a,b,c} gives true, and {a,d} gives false. An empty local set
        // gives true.
        return filePartsInFileTree.IsSubsetOf(filePartsOnServer);
    }
}
