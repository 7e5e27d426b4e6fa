/*
 * Walks every item the mount enumerates, picks a reconciler handler for each, and collects the
 * file operation requests the handlers return, along with a flag that is set when any item failed.
 * Items are skipped when they sit inside an ignored directory, sit under a directory already
 * scheduled for DeleteDir, or have a USN that could not be read or changed between two reads. All
 * handlers share one ReconciliationState, which later feeds the storage-fix reporting. Local
 * deletions that handlers flag are held until the walk ends; then the action summary is logged and
 * the deletions are applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class FileTreeReconciler : IFileTreeReconciler
{
    private readonly IPathHashConverter _pathHashConverter;
    private readonly IExceptionHandler<FileTreeReconciler> _exceptionHandler;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IReconcilerHandlerFactory _handlerFactory;
    private readonly ILogger<FileTreeReconciler> _logger;
    private readonly IMountInfoRetriever _mountInfoRetriever;
    private readonly IFileHydrationHandler _fileHydrationHandler;
    private readonly ICurrentUserProvider _currentUserProvider;
    private readonly IAppSettingsRepository _appSettingsRepository;

    public FileTreeReconciler(
        IPathHashConverter pathHashConverter,
        IExceptionHandler<FileTreeReconciler> exceptionHandler,
        IFileOperationWrapper fileOperationWrapper,
        IReconcilerHandlerFactory handlerFactory,
        ILogger<FileTreeReconciler> logger,
        IMountInfoRetriever mountInfoRetriever,
        IFileHydrationHandler fileHydrationHandler,
        ICurrentUserProvider currentUserProvider,
        IAppSettingsRepository appSettingsRepository)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _pathHashConverter = pathHashConverter;
        _exceptionHandler = exceptionHandler;
        _handlerFactory = handlerFactory;
        _logger = logger;
        _mountInfoRetriever = mountInfoRetriever;
        _fileHydrationHandler = fileHydrationHandler;
        _currentUserProvider = currentUserProvider;
        _appSettingsRepository = appSettingsRepository;
    }

    /// <summary>
    /// Returns the gathered requests and a retry flag. The flag is true when any item threw,
    /// including a duplicate path hitting actions.Add, because each failure is reported and the
    /// walk moves on to the next item.
    /// </summary>
    public async Task<(FileOperationRequest[] requests, bool triggerAllVaultReconciliation)> GetRequests(
        HashSet<Guid>? locallyExistingFileIds = null)
    {
        var retry = false;
        var reconciliationState = new ReconciliationState
        {
            LocallyExistingFileIds = locallyExistingFileIds ?? new HashSet<Guid>(),
        };

        var fileRequests = new List<FileOperationRequest>();
        // A stack, so ProcessDeletes enumerates items in reverse push order: an item pushed after
        // its parent directory is removed before that directory.
        var deletes = new Stack<FileSystemItem>();
        var ignoredDir = "";
        var actions = new Dictionary<string, ReconcilerAction>();

        foreach (var item in _mountInfoRetriever.EnumerateItems())
        {
            try
            {
                // First USN read, taken before a handler is chosen. The second read further down
                // is compared with it, so an item that changed in between is skipped rather than
                // reconciled.
                _fileOperationWrapper.TryGetUsn(item.Path, out var source);
                IReconcilerHandler handler = GetHandlerForItem(item);
                actions.Add(item.Path, handler.Action);

                // Only the most recent ignored directory that is not inside the held one is held. Its
                // descendants, when enumerated after it, are skipped below.
                if (handler is IgnoreHandler && item.IsDirectory && !item.Path.IsSubdirectoryOf(ignoredDir))
                {
                    ignoredDir = item.Path;
                }

                if (item.Path.IsSubdirectoryOf(ignoredDir))
                {
                    continue;
                }

                // A directory delete already among the gathered requests covers that directory's
                // whole subtree, so an item under it needs no request of its own. This holds only
                // for items enumerated after that directory.
                if (fileRequests
                    .Where(x => x.OperationType == FileOperation.DeleteDir)
                    .Any(x => item.Path.IsSubdirectoryOf(x.FilePath)))
                {
                    continue;
                }

                _fileOperationWrapper.TryGetUsn(item.Path, out var destination);
                if (source is null || destination is null)
                {
                    _logger.LogInformation(
                        "Could not retrieve USN for file `{File}`, skipping.",
                        _pathHashConverter.GetHashedPath(item.Path));

                    continue;
                }

                if (source.Usn != destination.Usn)
                {
                    _logger.LogInformation(
                        "USN didn't match for file `{File}`, skipping.",
                        _pathHashConverter.GetHashedPath(item.Path));

                    continue;
                }

                // Every handler receives the same state object, so anything a handler records in
                // it accumulates over the whole walk and is read later by LogStorageFixing.
                var reconcilerHandlerResult = await handler
                    .Reconcile(item.Path, reconciliationState);

                fileRequests.AddRange(reconcilerHandlerResult.OperationRequests);

                // Deletion is only queued here and is applied after the loop, once every handler
                // has run.
                if (reconcilerHandlerResult.ShouldDelete)
                {
                    deletes.Push(item);
                }

                if (!item.IsDirectory)
                {
                    _fileHydrationHandler.EvaluateHydrationForPath(item.Path);
                }
            }
            catch (Exception e)
            {
                // The path is hashed before logging, as in every log call here. The exception
                // carries an empty stack trace and holds the original error as its inner
                // exception.
                var path = _pathHashConverter.GetHashedPath(item);
                var exception = ExceptionHelper.CreateWithEmptyStackTrace<ReconciliationException>(path: path, inner: e);
                _exceptionHandler.HandleAsError(exception, $"Reconciliation failed for `{path}`");
                retry = true;
            }
        }

        // Storage-fix reporting runs only while the setting is on. LogStorageFixing turns the
        // setting off once no reuploads were counted.
        if (_appSettingsRepository.GetStorageFixEnabled())
        {
            await LogStorageFixing(reconciliationState);
        }

        LogActions(actions);
        ProcessDeletes(deletes);

        return (fileRequests.ToArray(), retry);
    }

    /// <summary>
    /// When picking a handler throws, reports the failure and falls back to the factory's
    /// Error-action handler. If the fallback also throws, the exception reaches the catch in
    /// GetRequests and marks the run for retry.
    /// </summary>
    private IReconcilerHandler GetHandlerForItem(FileSystemItem item)
    {
        try
        {
            return _handlerFactory.GetFor(item);
        }
        catch (Exception e)
        {
            var reconciliationException = new ReconciliationException(_pathHashConverter.GetHashedPath(item), innerException: e);
            _exceptionHandler.HandleAsError(exception: reconciliationException);

            return _handlerFactory.GetFor(item, ReconcilerAction.Error);
        }
    }

    private void ProcessDeletes(IEnumerable<FileSystemItem> deletes)
    {
        foreach (var item in deletes)
        {
            if (item.IsDirectory)
            {
                // A recursive delete removes a directory's contents, so they need no separate
                // entries.
                _fileOperationWrapper.DeleteDir(item.Path, recursive: true);
            }
            else
            {
                _fileOperationWrapper.Delete(item.Path);
            }
        }
    }

    /// <summary>
    /// Lists each path with a non-None action by its hash and only counts the None ones. For
    /// example, three None items and two ignored ones produce two lines followed by "None count:
    /// 3".
    /// </summary>
    private void LogActions(Dictionary<string, ReconcilerAction> actions)
    {
        var stringBuilder = new StringBuilder("Reconciler assigned following actions to files:\n");

        var noneCount = 0;
        foreach (var (path, action) in actions)
        {
            if (action == ReconcilerAction.None)
            {
                noneCount++;
                continue;
            }

            stringBuilder.AppendLine($"{_pathHashConverter.GetHashedPath(path)} - {action}");
        }

        stringBuilder.Append($"None count: {noneCount}");

        _logger.LogInformation(stringBuilder.ToString());
    }

    /// <summary>
    /// Reports a start message with both counters and a warning for each counter above zero. When
    /// nothing was set for reupload, it also reports a finished message and disables the
    /// storage-fix setting, so later runs skip this reporting. Any exception, including one from
    /// disabling the setting, is reported as an error instead of failing GetRequests.
    /// </summary>
    private async Task LogStorageFixing(ReconciliationState reconciliationState)
    {
        try
        {
            Exception exception = new StorageFixingStartedException(
                $"Reconciler reuploading {reconciliationState.WithoutContentSetForReupload}, skipping {reconciliationState.DehydratedWithoutContent} for user `{_currentUserProvider.User?.Id}`");
            _exceptionHandler.HandleAsInfo(exception.RethrowWithEmptyCallstack(), null);

            if (reconciliationState.DehydratedWithoutContent > 0)
            {
                exception = new DehydratedFileWithoutContentException(
                    $"User `{_currentUserProvider.User?.Id}` has {reconciliationState.DehydratedWithoutContent} dehydrated files without content");
                _exceptionHandler.HandleAsWarning(exception.RethrowWithEmptyCallstack(), null);
            }

            if (reconciliationState.WithoutContentSetForReupload > 0)
            {
                exception = new ReuploadingFileWithoutContentException(
                    $"User `{_currentUserProvider.User?.Id}` has {reconciliationState.WithoutContentSetForReupload} hydrated files without remote content set for reupload");
                _exceptionHandler.HandleAsWarning(exception.RethrowWithEmptyCallstack(), null);
            }

            if (reconciliationState.WithoutContentSetForReupload == 0)
            {
                exception = new StorageFixingFinishedException(
                    $"Reconciler finished fixing, skipped {reconciliationState.DehydratedWithoutContent} for user `{_currentUserProvider.User?.Id}`");

                _exceptionHandler.HandleAsInfo(exception.RethrowWithEmptyCallstack(), null);
                await _appSettingsRepository.DisableStorageFix();
            }
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Unexpected error logging storage fixes");
        }
    }
}
