/*
 * Walks every item the mount reports and turns each one into file operation requests. For each
 * item a handler is chosen, and that handler decides both the requests and whether the local item
 * must be removed. An item is skipped when it lies inside an ignored directory or under a
 * move-with-overwrite request already collected. It is also skipped when its USN is missing or
 * changes during processing. A failure on one item is reported with its hashed path and only sets
 * a flag, so the pass continues. After the loop the class optionally reports storage-fixing
 * counts, then logs each path's action, and only then deletes the queued items.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using EvriLix.FileTreeModule.Contracts;
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Contracts.Users;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Core.Extensions.Exceptions;
using EvriLix.Shared.Data;
using ReconciliationException = EvriLix.Shared.Data.ReconciliationException;

namespace EvriLix.FileTreeModule.Services;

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

    public FileTreeReconciler(IPathHashConverter pathHashConverter, IExceptionHandler<FileTreeReconciler> exceptionHandler, IFileOperationWrapper fileOperationWrapper, IReconcilerHandlerFactory handlerFactory, ILogger<FileTreeReconciler> logger, IMountInfoRetriever mountInfoRetriever, IFileHydrationHandler fileHydrationHandler, ICurrentUserProvider currentUserProvider, IAppSettingsRepository appSettingsRepository)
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

    /// <inheritdoc />
    public async Task<(FileOperationRequest[] Requests, bool ExecutedWithException)> GetRequests(HashSet<Guid>? locallyExistingFileIds = null)
    {
        bool executedWithException = false;
        // This state is passed to every handler call, and LogStorageFixing reads its counters
        // afterwards; a null argument becomes an empty set.
        ReconciliationState reconciliationState = new ReconciliationState() { LocallyExistingFileIds = locallyExistingFileIds ?? new HashSet<Guid>() };
        List<FileOperationRequest> fileOperationRequests = new();
        // Deletes are queued rather than done inline, so they happen only after every item has
        // been reconciled.
        Stack<FileSystemItem> fileDeleteQueue = new Stack<FileSystemItem>();
        // Starts empty and holds the most recently seen ignored directory that is not inside another one.
        var excludedDirectory = "";

        // The map is keyed by path; Add throws on a repeated path, and the per-item catch reports
        // that as a failure.
        Dictionary<string, ReconcilerAction> _reconcilerActions = new();

        foreach (var item in _mountInfoRetriever.EnumerateItems())
        {
            try
            {
                // This first USN reading is compared with a second reading taken after the skip
                // checks.
                _fileOperationWrapper.TryGetUsn(item.Path, out var usnFromFile);
                IReconcilerHandler handler = GetHandlerForItem(item);
                // The action is recorded before any skip check, so items skipped below still
                // appear in the action log.
                _reconcilerActions.Add(item.Path, handler.Action);

                // A nested ignored directory, already under the current excluded one, does not
                // replace it.
                if (handler is IgnoreHandler && item.IsDirectory && !item.Path.IsSubdirectoryOf(excludedDirectory))
                {
                    excludedDirectory = (string)item;
                }

                if (item.Path.IsSubdirectoryOf(excludedDirectory))
                {
                    continue;
                }

                // check if file has a move with overwrite request to see if we should skip the request for it
                // OS already handled it and USN changed - we still have old request for it saved in the DB from previous IPC
                if (fileOperationRequests
                    .Where(x => x.OperationType == FileOperation.Move_replace_existing)
                    .Any(x => item.Path.IsSubdirectoryOf(x.FilePath)))
                {
                    // The check covers only requests gathered earlier in this same pass.
                    continue;
                }

                // The following check is ran to catch a possible issue caused by USN number being changed without the change appearing in the journal,
                // which lead to finding no change for a file that was still changed by the OS despite the USN being newer than the last saved USN
                _fileOperationWrapper.TryGetUsn(item.Path, out var currentUsn);

                // USN can be null in some edge cases
                if (usnFromFile == null ||
                    currentUsn == null)
                {
                    _logger.LogInformation("Could not retrieve USN for file `{File}`, skipping.",
                        _pathHashConverter.GetHashedPath(item.Path));
                    continue;
                }

                // A differing reading means the item changed while this pass was handling it, so
                // it is not reconciled now.
                if (usnFromFile.Usn != currentUsn.Usn)
                {
                    _logger.LogInformation("USN didn't match for file `{File}`, skipping.",
                        _pathHashConverter.GetHashedPath(item.Path));
                    continue;
                }

                // The handler returns the requests to add and whether the local item should be
                // deleted.
                var result = await handler.Reconcile(item.Path, reconciliationState);

                fileOperationRequests.AddRange(result.OperationRequests);
                if (result.ShouldDelete)
                {
                    fileDeleteQueue.Push(item);
                }

                // Hydration is evaluated only for files, after their requests are collected.
                if (!item.IsDirectory)
                {
                    _fileHydrationHandler.EvaluateHydrationForPath(item.Path);
                }
            }
            catch (Exception e)
            {
                var filteredPath = _pathHashConverter.GetHashedPath((string)item);
                // The reported exception carries the hashed path rather than the raw one; setting
                // executedWithException tells the caller that this item's requests are absent from
                // the result.
                var exception = ExceptionHelper.CreateWithEmptyStackTrace<ReconciliationException>(filteredPath, e);
                _exceptionHandler.HandleAsError(exception, $"Reconciliation failed for `{filteredPath}`");

                executedWithException = true;
            }
        }

        // Check if we are in StorageFixing state 
        // log all situations we reconciled in the StorageFixState
        // disable StorageFixing state if the storage is already fixed
        if (_appSettingsRepository.GetStorageFixEnabled())
        {
            // This runs after the loop, so it sees the state left by every handler call.
            await LogStorageFixing(reconciliationState);
        }

        LogActions(_reconcilerActions);

        // Enumerating the stack yields the most recently queued item first, so deletes run in
        // reverse of enumeration order; an exception from a delete is not caught here and escapes
        // GetRequests.
        ProcessDeletes(fileDeleteQueue);
        return (fileOperationRequests.ToArray(), executedWithException);
    }

    private IReconcilerHandler GetHandlerForItem(FileSystemItem item)
    {
        try
        {
            // A factory failure is reported and replaced by the handler for the Error action; that
            // second call is unguarded, so if it throws, the caller's per-item catch handles it.
            return _handlerFactory.GetFor(item);
        }
        catch (Exception exception)
        {
            var filteredPath = _pathHashConverter.GetHashedPath((string)item);
            var mountException = new ReconciliationException(filteredPath, exception);
            _exceptionHandler.HandleAsError(mountException);
            return _handlerFactory.GetFor(item, ReconcilerAction.Error);
        }
    }

    private void ProcessDeletes(IEnumerable<FileSystemItem> deletes)
    {
        foreach (var fileOrDirectory in deletes)
        {
            if (fileOrDirectory.IsDirectory)
            {
                _fileOperationWrapper.DeleteDir(fileOrDirectory.Path, true);
            }
            else
            {
                _fileOperationWrapper.Delete(fileOrDirectory.Path);
            }
        }
    }

    private void LogActions(Dictionary<string, ReconcilerAction> actions)
    {
        const string message = "Reconciler assigned following actions to files:";

        var stringBuilder = new StringBuilder($"{message}\n");
        var noneCount = 0;

        foreach (var pair in actions)
        {
            // None actions are only counted, so the log holds one hashed line per other action
            // plus the count; for example three paths with two None and one Error give one line
            // and "None count: 2".
            if (pair.Value == ReconcilerAction.None)
            {
                noneCount++;
                continue;
            }
            stringBuilder.AppendLine($"{_pathHashConverter.GetHashedPath(pair.Key)} - {pair.Value}");
        }

        stringBuilder.Append($"None count: {noneCount}");

        _logger.LogInformation($"{stringBuilder.ToString()}");
    }

    private async Task LogStorageFixing(ReconciliationState reconciliationState)
    {
        try
        {
            // set user to reconcile right away and log info about skipped files queued for reupload; if nothing was skipped,
            // log success and disable storage fixing in the settings to do this just once
            var information =
                new StorageFixingStartedException($"Reconciler reuploading {reconciliationState.WithoutContentSetForReupload}, " +
                                                  $"skipping {reconciliationState.DehydratedWithoutContent} for user `{_currentUserProvider.User?.Id}`");

            // The start message is always reported, before either warning.
            _exceptionHandler.HandleAsInfo(information.RethrowWithEmptyCallstack());

            // log skipped files
            if (reconciliationState.DehydratedWithoutContent > 0)
            {
                var warning =
                    new DehydratedFileWithoutContentException($"User `{_currentUserProvider.User?.Id}` has {reconciliationState.DehydratedWithoutContent} dehydrated files without content");
                _exceptionHandler.HandleAsWarning(warning.RethrowWithEmptyCallstack());
            }

            // log reuploaded files
            if (reconciliationState.WithoutContentSetForReupload > 0)
            {
                var warning =
                    new ReuploadingFileWithoutContentException($"User `{_currentUserProvider.User?.Id}` has {reconciliationState.WithoutContentSetForReupload} hydrated files without remote content set for reupload");
                _exceptionHandler.HandleAsWarning(warning.RethrowWithEmptyCallstack());
            }

            // Disable StorageFixing, if none were queued 
            if (reconciliationState.WithoutContentSetForReupload == 0)
            {
                // Storage fixing stays enabled while anything was queued for reupload, so the next
                // pass reports again. For example, 0 reuploaded and 5 skipped gives the start
                // info, one warning for the 5, this finished info, and the disable call.
                var info = new StorageFixingFinishedException($"Reconciler finished fixing, skipped {reconciliationState.DehydratedWithoutContent} for user `{_currentUserProvider.User?.Id}`");
                _exceptionHandler.HandleAsInfo(info.RethrowWithEmptyCallstack());
                await _appSettingsRepository.DisableStorageFix();
            }
        }
        catch (Exception exception)
        {
            // Failures here, including one from DisableStorageFix, are reported but not rethrown,
            // so GetRequests still returns its requests.
            _exceptionHandler.HandleAsError(exception, "Unexpected error logging storage fixes");
        }
    }
}
