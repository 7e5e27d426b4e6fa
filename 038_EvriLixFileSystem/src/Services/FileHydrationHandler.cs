/*
 * Watches attribute-change notifications for files under the sync root and keeps each
 * placeholder's pin state in line with its attribute flags. The constructor subscribes to the
 * change source, skipping notifications while the sync provider state is Removed. It passes each
 * changed path to EvaluateHydrationForPath, which reads the attributes and asks either the pinner
 * or the unpinner to act. Failures are reported through the exception handler instead of being
 * thrown, and disposing the handler ends the subscription.
 */
using System;
using System.IO;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.Reactive.Observable;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using R3;

namespace EvriLix.FileSystem.Services;

internal sealed class FileHydrationHandler : IFileHydrationHandler, IDisposable
{
    private readonly IExceptionHandler<FileHydrationHandler> _exceptionHandler;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IPlaceholdersUnpinner _placeholdersUnpinner;
    private readonly IPlaceholdersPinner _placeholdersPinner;
    private readonly ILogger<FileHydrationHandler> _logger;
    /// <summary>
    /// Subscription to the attribute-change stream, kept only so that Dispose can end it.
    /// </summary>
    private readonly IDisposable _fileChangesSourceDisposable;

    public FileHydrationHandler(
        IExceptionHandler<FileHydrationHandler> exceptionHandler,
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

        _fileChangesSourceDisposable = fileAttributeChangeSource.AttributeChangesObservable
            .Where(_ => syncProviderStateService.State != SyncProviderState.Removed) // Filter out removal of the filter as that causes all files to hydrate
            .SubscribeHandled(EvaluateHydrationForPath, _exceptionHandler);
    }

    /// <summary>
    /// Decides from three attribute flags whether to pin, unpin or leave a path alone. The
    /// subscription calls it for each changed path.
    /// </summary>
    public void EvaluateHydrationForPath(string filePath)
    {
        try
        {
            // The attributes are read only once, so every flag below comes from the same snapshot
            // of the file.
            var fileAttributes = _fileOperationWrapper.GetAttributes(filePath);

            // handle only files
            if (fileAttributes.HasFlag(FileAttributesEx.Directory))
            {
                return;
            }

            var hasPinnedFlag = fileAttributes.HasFlag(FileAttributesEx.Pinned);
            var hasUnpinnedFlag = fileAttributes.HasFlag(FileAttributesEx.Unpinned);
            var hasRecallOnDataAccessFlag = fileAttributes.HasFlag(FileAttributesEx.RecallOnDataAccess);

            var pinningNeeded = !hasPinnedFlag && hasUnpinnedFlag && hasRecallOnDataAccessFlag;
            var unpinningNeeded = hasPinnedFlag && !hasUnpinnedFlag && !hasRecallOnDataAccessFlag;
            var miss = !hasPinnedFlag && !hasUnpinnedFlag && !hasRecallOnDataAccessFlag;

            // Three combinations return here: Unpinned with RecallOnDataAccess, Pinned alone, and
            // no flags at all. For example, Unpinned | RecallOnDataAccess stops here, while Pinned
            // | RecallOnDataAccess falls through and is pinned.
            if (pinningNeeded || miss || unpinningNeeded)
            {
                return;
            }

            // Any remaining case with Pinned set is pinned. Without Pinned, only Unpinned without
            // RecallOnDataAccess is unpinned. RecallOnDataAccess on its own matches neither
            // branch, so nothing happens.
            if (hasPinnedFlag)
            {
                _logger.LogDebug("Pinning placeholder {path} - hasPinnedFlag: {hasPinnedFlag}, hasUnpinnedFlag: {hasUnpinnedFlag}, hasRecallOnDataAccessFlag: {hasRecallOnDataAccessFlag}", filePath, hasPinnedFlag, hasUnpinnedFlag, hasRecallOnDataAccessFlag);
                _placeholdersPinner.PinPlaceholder(filePath);
            }
            else if (hasUnpinnedFlag)
            {
                _logger.LogDebug("Unpinning placeholder {path} - hasPinnedFlag: {hasPinnedFlag}, hasUnpinnedFlag: {hasUnpinnedFlag}, hasRecallOnDataAccessFlag: {hasRecallOnDataAccessFlag}", filePath, hasPinnedFlag, hasUnpinnedFlag, hasRecallOnDataAccessFlag);
                _placeholdersUnpinner.UnpinPlaceholder(filePath);
            }
        }
        catch (FileNotFoundException fnex)
        {
            // A path removed between the notification and the attribute read is an expected case,
            // so it is logged only at debug level.
            _exceptionHandler.HandleAsDebug(fnex, "Couldn't hydrate/dehydrate file as it was already deleted `" + filePath + "`");
        }
        catch (DirectoryNotFoundException dnex)
        {
            _exceptionHandler.HandleAsDebug(dnex, "Couldn't hydrate/dehydrate file as it was already deleted `" + filePath + "`");
        }
        catch (UnauthorizedAccessException authEx)
        {
            // Access denied is logged as a warning and is not rethrown.
            _exceptionHandler.HandleAsWarning(authEx, "Couldn't hydrate/dehydrate file as the access was denied `" + filePath + "`");
        }
        catch (Exception ex)
        {
            // Every other exception is logged as a warning and swallowed, so a failure in the
            // attribute read or in a pin or unpin call does not leave this method.
            _exceptionHandler.HandleAsWarning(ex, "For unexpected reason, failed to hydrate/dehydrate the file: `" + filePath + "`");
        }
    }

    public void Dispose()
    {
        _fileChangesSourceDisposable.Dispose();
    }
}
