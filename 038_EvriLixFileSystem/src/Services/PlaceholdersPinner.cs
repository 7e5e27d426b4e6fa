/*
 * Hydrates cloud placeholders through an ActionBlock that runs up to ten at a time. PinPlaceholder
 * queues a single file, or every file under a directory found through IFileTraverser. PinCore
 * skips paths without a cloud tag, hydrates the rest and logs failures without throwing.
 */
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.Wrappers.IO;

namespace EvriLix.FileSystem.Services;

internal class PlaceholdersPinner
    : IPlaceholdersPinner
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

        // With unbounded capacity, Post is never declined for lack of space, only if the block has
        // completed or faulted.
        _filesToPin = new ActionBlock<string>(PinCore,
            new ExecutionDataflowBlockOptions()
            {
                BoundedCapacity = DataflowBlockOptions.Unbounded,
                MaxDegreeOfParallelism = 10
            });
    }

    public void PinPlaceholder(string path)
    {
        // Files are checked first. A path that is neither a file nor a directory reaches only the
        // error log.
        if (_fileOperationWrapper.FileExists(path))
        {
            if (!_filesToPin.Post(path))
            {
                _logger.LogError("Unable to post a placeholder pinning.");
            }

            return;
        }

        if (_fileOperationWrapper.DirectoryExists(path))
        {
            // The traverser's defaults yield files only, including those in nested folders, so
            // directories themselves are never queued.
            foreach (var childPath in _fileTraverser.TraverseItems(path))
            {
                _filesToPin.Post(childPath);
            }

            return;
        }

        _logger.LogError("The path was not found when trying to pin the placeholders.");
    }

    private void PinCore(string filePath)
    {
        try
        {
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
        catch (Exception ex)
        {
            // The path is hashed before this error is logged, while the debug messages above log
            // the raw path.
            _logger.LogError(ex, "Failed to pin the file `{FilePath}`", _pathHashConverter.GetHashedPath(filePath));
        }
    }
}
