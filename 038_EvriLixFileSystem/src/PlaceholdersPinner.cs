/*
 * Hydrates cloud placeholders in the background, for one file or every file under a directory.
 * PinPlaceholder resolves the path and posts file paths to an ActionBlock, which runs PinCore on
 * up to ten files at a time. The call returns before any hydration finishes, so results show only
 * in the logs. PinCore catches every exception, so one bad file does not fault the block.
 */
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.FileSystem;

internal class PlaceholdersPinner : IPlaceholdersPinner
{
    private readonly ILogger<PlaceholdersPinner> _logger;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IFileTraverser _fileTraverser;
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IPathHashConverter _pathHashConverter;

    private readonly ActionBlock<string> _filesToPin;

    public PlaceholdersPinner(
        ILogger<PlaceholdersPinner> logger,
        IFileOperationWrapper fileOperationWrapper,
        IFileTraverser fileTraverser,
        ICloudFilterApi cloudFilterApi,
        IPathHashConverter pathHashConverter)
    {
        _logger = logger;
        _fileOperationWrapper = fileOperationWrapper;
        _fileTraverser = fileTraverser;
        _cloudFilterApi = cloudFilterApi;
        _pathHashConverter = pathHashConverter;
        // With unbounded capacity, posting is never held back by queued work; a post fails only if
        // the block stops accepting messages.
        _filesToPin = new ActionBlock<string>(
            PinCore,
            new ExecutionDataflowBlockOptions
            {
                BoundedCapacity = DataflowBlockOptions.Unbounded,
                MaxDegreeOfParallelism = 10
            });
    }

    public void PinPlaceholder(string path)
    {
        if (_fileOperationWrapper.FileExists(path))
        {
            if (!_filesToPin.Post(path))
            {
                _logger.LogError("Unable to post a placeholder pinning.");
            }
        }
        else if (_fileOperationWrapper.DirectoryExists(path))
        {
            // Without includeDirectories the traversal yields files only, so only files reach the
            // block; a failed post in this loop is ignored.
            var filesToPin = _fileTraverser.TraverseItems(path);
            foreach (var fileToPin in filesToPin)
            {
                _ = _filesToPin.Post(fileToPin);
            }
        }
        else
        {
            _logger.LogError("The path was not found when trying to pin the placeholders.");
        }
    }

    private void PinCore(string filePath)
    {
        // The file can vanish between posting and processing, which logs at debug level; any other
        // failure is logged with the path passed through GetHashedPath rather than as is.
        try
        {
            // An item without a cloud tag is skipped with a debug log, so posting a plain local
            // file has no other effect.
            if (!_cloudFilterApi.HasCloudTag(filePath))
            {
                _logger.LogDebug("`{FilePath}` is not a cloud file, skipping pinning.", filePath);
                return;
            }

            _logger.LogDebug("Hydrating `{FilePath}`.", filePath);
            _cloudFilterApi.HydratePlaceholder(filePath);
        }
        catch (FileNotFoundException ex)
        {
            _logger.LogDebug(ex, "File `{FilePath}` was not found when trying to pin it.", filePath);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to pin the file `{FilePath}`", _pathHashConverter.GetHashedPath(filePath));
        }
    }
}
