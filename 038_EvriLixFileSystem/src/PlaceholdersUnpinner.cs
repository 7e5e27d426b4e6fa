/*
 * Dehydrates cloud placeholders in the background, for one file or every file under a directory,
 * subject to a dehydration guard. UnpinPlaceholder posts file paths to an ActionBlock that runs
 * the async UnpinCore on up to five files at once. Because the block awaits the returned task, the
 * time spent in the guard call counts toward that limit. Every failure is caught and logged per
 * file, so one bad file does not fault the block.
 */
using System.Runtime.InteropServices;
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.FileSystem;

internal class PlaceholdersUnpinner : IPlaceholdersUnpinner
{
    private readonly ILogger<PlaceholdersUnpinner> _logger;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IFileTraverser _fileTraverser;
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly IDehydrationGuard _dehydrationGuard;

    private readonly ActionBlock<string> _filesToUnpin;

    public PlaceholdersUnpinner(
        ILogger<PlaceholdersUnpinner> logger,
        IFileOperationWrapper fileOperationWrapper,
        IFileTraverser fileTraverser,
        ICloudFilterApi cloudFilterApi,
        IPathHashConverter pathHashConverter,
        IDehydrationGuard dehydrationGuard)
    {
        _logger = logger;
        _fileOperationWrapper = fileOperationWrapper;
        _fileTraverser = fileTraverser;
        _cloudFilterApi = cloudFilterApi;
        _pathHashConverter = pathHashConverter;
        _dehydrationGuard = dehydrationGuard;
        _filesToUnpin = new ActionBlock<string>(
            UnpinCore,
            new ExecutionDataflowBlockOptions
            {
                BoundedCapacity = DataflowBlockOptions.Unbounded,
                MaxDegreeOfParallelism = 5
            });
    }

    public void UnpinPlaceholder(string path)
    {
        // Post results are ignored in both branches, and a directory is expanded to its files
        // through TraverseItems.
        if (_fileOperationWrapper.FileExists(path))
        {
            _filesToUnpin.Post(path);
        }
        else if (_fileOperationWrapper.DirectoryExists(path))
        {
            var filesToUnpin = _fileTraverser.TraverseItems(path);
            foreach (var fileToUnpin in filesToUnpin)
            {
                _filesToUnpin.Post(fileToUnpin);
            }
        }
        else
        {
            _logger.LogError("The path was not found when trying to pin the placeholders.");
        }
    }

    private async Task UnpinCore(string filePath)
    {
        // A file that vanished after posting logs at debug level, and a COMException with the
        // HResult tested below is logged as information; anything else is logged as an error with
        // a hashed path.
        try
        {
            if (!_cloudFilterApi.HasCloudTag(filePath))
            {
                _logger.LogDebug("`{FilePath}` is not a cloud file, skipping unpinning.", filePath);
                return;
            }

            // The guard decides from the placeholder's Id and LockerId; a refusal reverts the
            // placeholder instead of dehydrating it, and the method stops there.
            var placeholder = _cloudFilterApi.GetBasicPlaceholderInfo(filePath);
            if (!await _dehydrationGuard.CanDehydrate(placeholder.FileIdentity.Id, placeholder.FileIdentity.LockerId))
            {
                _logger.LogInformation("Not dehydrating due to not passing guard");
                _cloudFilterApi.RevertPlaceholder(filePath);
                return;
            }

            _logger.LogDebug("Dehydrating `{FilePath}`.", filePath);
            _cloudFilterApi.DehydratePlaceholder(filePath);
        }
        catch (FileNotFoundException ex)
        {
            _logger.LogDebug(ex, "File `{FilePath}` was not found when trying to unpin it.", filePath);
        }
        catch (COMException ex) when (ex.HResult == unchecked((int)0x80070179))
        {
            _logger.LogInformation(ex, "Prevented dehydration of file that is not in sync");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to unpin the file `{FilePath}`", _pathHashConverter.GetHashedPath(filePath));
        }
    }
}
