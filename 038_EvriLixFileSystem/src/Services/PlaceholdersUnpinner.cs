/*
 * Dehydrates cloud placeholder files, either one file or every item found under a directory.
 * UnpinPlaceholder only queues paths on an ActionBlock and returns without waiting. The block then
 * runs UnpinCore on up to five paths at a time. For each path, UnpinCore checks the cloud tag,
 * reads the file identity and asks the dehydration guard for permission. It then dehydrates the
 * placeholder, or reverts it if the guard refuses. Failures inside that work are logged rather
 * than thrown, so one bad file does not stop the rest of the queue.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.Wrappers.IO;
using System.Threading.Tasks.Dataflow;

namespace EvriLix.FileSystem.Services;

internal class PlaceholdersUnpinner : IPlaceholdersUnpinner
{
    private readonly ILogger<PlaceholdersUnpinner> _logger;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IFileTraverser _fileTraverser;
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly IDehydrationGuard _dehydrationGuard;
    /// <summary>
    /// The queue has unbounded capacity, so Post is not turned away for lack of room. The block is
    /// never completed here, so it keeps accepting paths for the life of this object.
    /// </summary>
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
            action: UnpinCore,
            dataflowBlockOptions: new ExecutionDataflowBlockOptions
            {
                BoundedCapacity = DataflowBlockOptions.Unbounded,
                MaxDegreeOfParallelism = 5
            });
    }

    /// <summary>
    /// The call returns as soon as the paths are queued, so callers cannot tell when the files are
    /// done or whether they succeeded. A path that is neither a file nor a directory is only
    /// logged.
    /// </summary>
    public void UnpinPlaceholder(string path)
    {
        // If the path is a file, we can directly call the unpinning method.
        if (_fileOperationWrapper.FileExists(path))
        {
            _ = _filesToUnpin.Post(path);
            return;
        }

        if (_fileOperationWrapper.DirectoryExists(path))
        {
            // Every item the traverser yields is queued, and UnpinCore sorts out which of them are
            // cloud files.
            var files = _fileTraverser.TraverseItems(path);
            foreach (var entry in files)
            {
                _ = _filesToUnpin.Post(entry);
            }
            return;
        }

        _logger.LogError("The path was not found when trying to pin the placeholders.");
    }

    /// <summary>
    /// Files without a cloud tag are skipped before any placeholder info is read for them.
    /// </summary>
    private async Task UnpinCore(string filePath)
    {
        try
        {
            if (!_cloudFilterApi.HasCloudTag(filePath))
            {
                _logger.LogDebug("`{FilePath}` is not a cloud file, skipping unpinning.",
                    filePath);
                return;
            }

            var fileMetadata = _cloudFilterApi.GetBasicPlaceholderInfo(filePath);
            var fileIdentity = fileMetadata.FileIdentity;

            // When the guard refuses, the placeholder is reverted instead of being left as it is,
            // and no dehydration is attempted.
            if(!await _dehydrationGuard.CanDehydrate(fileIdentity.Id, fileIdentity.LockerId))
            {
                _logger.LogInformation("Not dehydrating due to not passing guard");
                _cloudFilterApi.RevertPlaceholder(filePath);
                return;
            }

            _logger.LogDebug("Dehydrating `{FilePath}`.", filePath);

            _cloudFilterApi.DehydratePlaceholder(filePath);
        }
        catch (FileNotFoundException e)
        {
            _logger.LogDebug(e, "File `{FilePath}` was not found when trying to unpin it.", filePath);
        }
        catch (COMException exception) when (exception.HResult == unchecked((int)0x80070179))
        {
            // This is OK, state was explicitly requested, but we are currently doing something with the file on sync client side
            // so the operation is ignored until next file sync
            _logger.LogInformation(exception, "Prevented dehydration of file that is not in sync");
        }
        catch (Exception exception)
        {
            // Only this catch logs the hashed path; the other catches log the raw path.
            _logger.LogError(exception, "Failed to unpin the file `{FilePath}`",
                _pathHashConverter.GetHashedPath(filePath));
        }
    }
}
