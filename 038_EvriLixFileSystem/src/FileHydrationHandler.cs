/*
 * Watches file attribute changes and turns the pin flags a file carries into a pin or unpin
 * request. The constructor subscribes to the attribute-change stream. It drops events while the
 * sync provider state is Start and hands every other path to EvaluateHydrationForPath, which reads
 * the attributes again and decides. The decision goes to the pinner or the unpinner, and failures
 * are reported through the exception handler rather than thrown. Dispose ends the subscription, so
 * no evaluation starts after it.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;
namespace EvriLix.FileSystem;
// * The class hydrates/dehydrates files according to their "pinned" or not pinned state
internal sealed class FileHydrationHandler : IFileHydrationHandler, IDisposable
{
    private readonly IExceptionHandler<FileHydrationHandler> _exceptionHandler;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IPlaceholdersUnpinner _placeholdersUnpinner;
    private readonly IPlaceholdersPinner _placeholdersPinner;
    private readonly ILogger<FileHydrationHandler> _logger;
    /// <summary>
    /// Subscription to the attribute-change stream; it is owned here and released only by Dispose.
    /// </summary>
    private readonly IDisposable _fileChangesSourceDisposable;
    public FileHydrationHandler(IExceptionHandler<FileHydrationHandler> exceptionHandler,
                                IFileAttributeChangeSource fileAttributeChangeSource,
                                IPlaceholdersUnpinner placeholdersUnpinner,
                                IFileOperationWrapper fileOperationWrapper,
                                IPlaceholdersPinner placeholdersPinner,
                                ISyncProviderStateService syncProviderStateService,
                                ILogger<FileHydrationHandler> logger)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _placeholdersUnpinner = placeholdersUnpinner;
        _placeholdersPinner = placeholdersPinner;
        _logger = logger;
        _exceptionHandler = exceptionHandler;
        // The state filter is checked on each event, not once at construction, so changes that
        // arrive while the provider is in Start are dropped rather than queued.
        _fileChangesSourceDisposable = fileAttributeChangeSource.AttributeChangesObservable
                                                                .Where(_ => syncProviderStateService.State != SyncProviderState.Start)
                                                                .SubscribeHandled(EvaluateHydrationForPath, exceptionHandler);
    }
    /// <summary>
    /// Also public, so callers can evaluate a path directly; the attributes are read fresh, because
    /// only the path arrives with the event.
    /// </summary>
    public void EvaluateHydrationForPath(string filePath)
    {
        try
        {
            var fileAttributes = _fileOperationWrapper.GetAttributes(filePath);
            if (fileAttributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_DIRECTORY))
            {
                // * Directories are not hydrated/dehydrated
                return;
            }
            var hasPinnedFlag = fileAttributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_PINNED);
            var hasUnpinnedFlag = fileAttributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_UNPINNED);
            var hasRecallOnDataAccessFlag = fileAttributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS);
            // Three flag combinations count as settled and are skipped: unpinned plus
            // recall-on-data-access without pinned, pinned alone, and none of the three.
            var includedInPin = !hasPinnedFlag && hasUnpinnedFlag && hasRecallOnDataAccessFlag;
            var excludedFromPin = hasPinnedFlag && !hasUnpinnedFlag && !hasRecallOnDataAccessFlag;
            var noExplicitPinState = !hasPinnedFlag && !hasUnpinnedFlag && !hasRecallOnDataAccessFlag;
            var shouldSkipPlaceholderPinChange = includedInPin || noExplicitPinState || excludedFromPin;
            if (shouldSkipPlaceholderPinChange)
            {
                // * Don't trigger any action
                return;
            }
            // Any remaining combination with the pinned flag is pinned. For example, pinned plus
            // recall-on-data-access is not the pinned-alone case, so it reaches this branch.
            // Recall-on-data-access alone matches neither branch and does nothing.
            if (hasPinnedFlag)
            {
                _logger.LogDebug("Pinning placeholder {path} - hasPinnedFlag: {hasPinnedFlag}, hasUnpinnedFlag: {hasUnpinnedFlag}, hasRecallOnDataAccessFlag: {hasRecallOnDataAccessFlag}", filePath, hasPinnedFlag, hasUnpinnedFlag, hasRecallOnDataAccessFlag);
                _placeholdersPinner.PinPlaceholder(filePath);
            }
            else if (hasUnpinnedFlag)
            {
                // Only unpinned without recall-on-data-access, with pinned clear, lands here.
                _logger.LogDebug("Unpinning placeholder {path} - hasPinnedFlag: {hasPinnedFlag}, hasUnpinnedFlag: {hasUnpinnedFlag}, hasRecallOnDataAccessFlag: {hasRecallOnDataAccessFlag}", filePath, hasPinnedFlag, hasUnpinnedFlag, hasRecallOnDataAccessFlag);
                _placeholdersUnpinner.UnpinPlaceholder(filePath);
            }
        }
        catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException)
        {
            // A path deleted between the event and the attribute read is an expected case, so it
            // is logged at debug level only.
            _exceptionHandler.HandleAsDebug(e, "Couldn't hydrate/dehydrate file as it was already deleted `" + filePath + "`");
        }
        catch (Exception e) when (e is UnauthorizedAccessException)
        {
            _exceptionHandler.HandleAsWarning(e, "Couldn't hydrate/dehydrate file as the access was denied `" + filePath + "`");
        }
        catch (Exception e)
        {
            // The filtered catches above are tried first; this one takes everything else, so no
            // exception is rethrown from here.
            _exceptionHandler.HandleAsWarning(e, "For unexpected reason, failed to hydrate/dehydrate the file: `" + filePath + "`");
        }
    }
    public void Dispose()
    {
        _fileChangesSourceDisposable.Dispose();
    }
}
