/*
 * Turns a stream of raw file system change notifications into batches of file operation requests.
 * The constructor drops changes whose event time falls inside the latest reconciliation period. It
 * collects the remaining changes into batches that close after three quiet seconds or at 100
 * changes, and processes up to four batches at once on the thread pool. Each batch first collapses
 * atomic save patterns into a single Modify, then groups changes per file by following renames and
 * quick delete-create moves, then reduces each group to Add, Delete, Rename, NonAtomicSave and/or
 * Update requests. The injected filters then split the requests into processed and filtered-out
 * lists, and non-empty results are shared among subscribers.
 */
using System.Diagnostics.CodeAnalysis;

using Microsoft.Extensions.Logging;

using R3;

using EvriLix.FileSystem.Contracts;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.Reactive.Observable;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;
using EvriLix.Shared;

namespace EvriLix.FileSystem.Services;

internal class FileSystemChangesAggregator : IFileAggregationResultSource
{
    /// <summary>
    /// Upper bound on changes per batch: a batch closes at this count even while changes keep
    /// arriving inside the debounce window.
    /// </summary>
    private const int MAX_BUFFER_SIZE = 100;

    /// <summary>
    /// Quiet period of the debounce that closes a batch; changes arriving less than three seconds
    /// apart keep one batch open until the count limit.
    /// </summary>
    private static readonly TimeSpan _batchThreshold = TimeSpan.FromSeconds(3);
    /// <summary>
    /// A Delete followed by a Create of the same file name within this gap is treated as a move.
    /// For example, Delete at 0 ms and Create at 80 ms join one group, while events 150 ms apart
    /// stay in separate groups.
    /// </summary>
    private static readonly TimeSpan _moveThreshold = TimeSpan.FromMilliseconds(100);
    /// <summary>
    /// Number of batches SelectAwait may process concurrently.
    /// </summary>
    private static readonly int _maxDegreeOfParallelism = 4;
    /// <summary>
    /// Invoked once per batch, so each batch works with a freshly obtained set of filters.
    /// </summary>
    private readonly Func<IEnumerable<IFileChangeFilter>> _fileChangeFiltersFactory;
    private readonly ILogger<FileSystemChangesAggregator> _logger;
    private readonly IExceptionHandler<FileSystemChangesAggregator> _exceptionHandler;

    /// <summary>
    /// Shared stream of non-empty aggregation results; Publish and RefCount keep a single upstream
    /// subscription while at least one subscriber exists.
    /// </summary>
    public R3.Observable<FileAggregationResult> FileAggregationResultObservable { get; }

    public FileSystemChangesAggregator(
        Func<IEnumerable<IFileChangeFilter>> fileChangeFiltersFactory,
        IFileSystemChangeSource filteredFileSystemChangeWatcher,
        IReconciliationProgressSource reconciliationProgress,
        ITimeProvidersSource timeProviderSource,
        ILogger<FileSystemChangesAggregator> logger,
        IExceptionHandler<FileSystemChangesAggregator> exceptionHandler)
    {
        _fileChangeFiltersFactory = fileChangeFiltersFactory;
        _logger = logger;
        _exceptionHandler = exceptionHandler;

        // Emits once the change stream has been quiet for three seconds and serves only as the
        // closing signal for batches.
        R3.Observable<FileChangeModel> boundaryObservable = filteredFileSystemChangeWatcher.ChangesObservable
            .Debounce(_batchThreshold, timeProviderSource.Default);

        // WithLatestFrom passes a change only after the reconciliation source has produced at
        // least one period, pairing it with the most recent one. Changes timed exactly at Start or
        // End count as inside and are dropped. Task.Run moves the synchronous batch processing off
        // the subscription thread, and results for which IsEmpty is true are not published.
        FileAggregationResultObservable = filteredFileSystemChangeWatcher.ChangesObservable
            .WithLatestFrom(reconciliationProgress.ReconciliationProgressObservable, (change, period) => (change, period))
            .Where(t => t.change.EventTime < t.period.Start || t.change.EventTime > t.period.End)
            .Select(t => t.change)
            .BufferUniqueByBoundaryOrCount(boundaryObservable,
                                           MAX_BUFFER_SIZE,
                                           FileChangeModel.DefaultComparer)
            .SelectAwait(async (fileChanges, ct) => await Task.Run(() => HandleFileChanges(fileChanges)),
                         R3.AwaitOperation.SequentialParallel,
                         configureAwait: false,
                         cancelOnCompleted: false,
                         maxConcurrent: _maxDegreeOfParallelism)
            .Where(r => !r.IsEmpty())
            .Publish()
            .RefCount();
    }

    /// <summary>
    /// Stage order matters: atomic saves are collapsed first, then changes are grouped per file,
    /// then each group is reduced to requests. Any exception is reported and yields CreateEmpty, so
    /// it does not escape into the stream.
    /// </summary>
    private FileAggregationResult HandleFileChanges(FileChangeModel[] fileChanges)
    {
        try
        {
            _logger.LogInformation("Processing {Count} change notifications", fileChanges.Length);
            // Obtained once per batch and passed to every ShouldBeProcessed call below.
            var fileChangeFilters = _fileChangeFiltersFactory();
            // Each group from GroupSingleFileChanges yields zero to two requests; requests
            // accepted by every filter go to changedFiles and the rest to filteredFiles.
            var (changedFiles, filteredFiles) = GroupSingleFileChanges(HandleAtomicSaveOperations(fileChanges)).Values
                                                                                                               .ToArray()
                                                                                                               .SelectMany(HandleSingleFileChanges)
                                                                                                               .ToArray()
                                                                                                               .Split(file => ShouldBeProcessed(file, fileChangeFilters));
            _logger.LogInformation("Aggregated files to {Changed} Changed and {Filtered} Filtered out",
                changedFiles.Length,
                filteredFiles.Length);
            return new FileAggregationResult
            {
                AggregatedFileChanges = changedFiles,
                FilteredOutFileChanges = filteredFiles
            };
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Exception caught when handling file changes.");
            return FileAggregationResult.CreateEmpty();
        }
    }

    /// <summary>
    /// A request is kept only if every filter accepts it, so an empty filter set accepts
    /// everything. A filter that throws marks the request as filtered out instead of failing the
    /// batch.
    /// </summary>
    private bool ShouldBeProcessed(FileOperationRequest file, IEnumerable<IFileChangeFilter> fileChangeFilters)
    {
        try
        {
            return fileChangeFilters.All(x => x.ShouldBeProcessed(file));
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, $"Could not check a file for processing {file.OperationType}");
            return false;
        }
    }

    /// <summary>
    /// Reduces one file's ordered changes to requests; the checks run in a fixed order and the
    /// first three return early. For example, Delete /a/x.txt then Create /b/x.txt within the move
    /// threshold forms one group whose Create follows a Delete of another path. That yields neither
    /// Delete nor Add, so it becomes NonAtomicSave for /b/x.txt from /a/x.txt.
    /// </summary>
    private static FileOperationRequest[] HandleSingleFileChanges(List<FileChangeModel> fileChanges)
    {
        // A file created and then deleted within the batch produces no request.
        if (IsNewFileDeleted(fileChanges))
        {
            return [];
        }

        // Path the file had before the batch: the first change's old path if it was a rename,
        // otherwise its path.
        var originalFilePath = string.IsNullOrEmpty(fileChanges[0].OldFilePath) ? fileChanges[0].FilePath : fileChanges[0].OldFilePath;

        // Must run before TryGetRenameOperation, which reads the element after the last Delete and
        // relies on the group not ending in a Delete.
        if (TryGetDeleteOperation(fileChanges, originalFilePath, out var deleteRequest))
        {
            return [deleteRequest];
        }

        var newestFilePath = fileChanges.Last().FilePath;

        // An Add wins over any Modify or Rename in the same group, e.g. Create a then Modify a
        // gives only Add a.
        if (TryGetAddOperation(fileChanges, newestFilePath, out var addRequest))
        {
            return [addRequest];
        }

        // A rename or non-atomic save and an update can both apply, e.g. Rename a to b then Modify
        // b yields Rename(b, a) and Update(b, a).
        var operations = new List<FileOperationRequest>(2);

        if (TryGetRenameOperation(fileChanges, originalFilePath, newestFilePath, out var renameRequest))
        {
            operations.Add(renameRequest);
        }

        if (TryGetUpdateOperation(fileChanges, originalFilePath, newestFilePath, out var updateRequest))
        {
            operations.Add(updateRequest);
        }

        return operations.ToArray();
    }

    /// <summary>
    /// Builds groups keyed by each file's current path, keeping changes in arrival order; a rename
    /// or detected move re-keys the group to the new path.
    /// </summary>
    private static Dictionary<string, List<FileChangeModel>> GroupSingleFileChanges(IEnumerable<FileChangeModel> fileChanges)
    {
        var sortedChangesDictionary = new Dictionary<string, List<FileChangeModel>>();
        var deletedFilesDictionary = new Dictionary<string, FileChangeModel>();

        foreach (var fileChange in fileChanges)
        {
            // Deletes are indexed by file name rather than full path, so a Create of the same name
            // in another folder can match; the Delete itself still goes through the grouping
            // below.
            if (fileChange.ChangeType == FileChangeType.Delete)
            {
                deletedFilesDictionary[fileChange.FileName] = fileChange;
            }

            // Move case: the deleted file's group is re-keyed to the new path and the Create
            // appended, skipping the branches below.
            if (fileChange.ChangeType == FileChangeType.Create
                && deletedFilesDictionary.TryGetValue(fileChange.FileName, out var deletedFileChange)
                && fileChange.EventTime.Subtract(deletedFileChange.EventTime) <= _moveThreshold)
            {
                sortedChangesDictionary.RenameKey(deletedFileChange.FilePath, fileChange.FilePath);
                sortedChangesDictionary[fileChange.FilePath].Add(fileChange);
                continue;
            }

            // A new path with no rename source starts its own group.
            if (string.IsNullOrEmpty(fileChange.OldFilePath) && !sortedChangesDictionary.ContainsKey(fileChange.FilePath))
            {
                sortedChangesDictionary[fileChange.FilePath] = [fileChange];
            }
            else if (!string.IsNullOrEmpty(fileChange.OldFilePath) && sortedChangesDictionary.ContainsKey(fileChange.OldFilePath))
            {
                // Rename of a tracked path carries its history to the new path.
                sortedChangesDictionary.RenameKey(fileChange.OldFilePath, fileChange.FilePath);
                sortedChangesDictionary[fileChange.FilePath].Add(fileChange);
            }
            else if (!string.IsNullOrEmpty(fileChange.OldFilePath) && !sortedChangesDictionary.ContainsKey(fileChange.OldFilePath))
            {
                // A rename whose source was not seen in this batch starts a group at the new path,
                // replacing any group already there.
                sortedChangesDictionary[fileChange.FilePath] = [fileChange];
            }
            else
            {
                // Further change on a path that already has a group.
                sortedChangesDictionary[fileChange.FilePath].Add(fileChange);
            }
        }

        return sortedChangesDictionary;
    }

    /// <summary>
    /// True for a group that starts with Create and ends with Delete, whatever lies between.
    /// </summary>
    private static bool IsNewFileDeleted(List<FileChangeModel> fileChanges) =>
        fileChanges[0].ChangeType == FileChangeType.Create && fileChanges.Last().ChangeType == FileChangeType.Delete;

    private static bool TryGetAddOperation(
        List<FileChangeModel> fileChanges,
        string newestFilePath,
        [NotNullWhen(true)] out FileOperationRequest? request)
    {
        // Positions of every Create; Add is returned if any of them is an addition per IsAddition,
        // while a Create after a Delete of another path, as in a move, does not count.
        var creations = fileChanges.Select((item, index) => new
                                   {
                                       Item = item,
                                       Index = index
                                   })
                                   .Where(x => x.Item.ChangeType == FileChangeType.Create)
                                   .Select(x => x.Index)
                                   .ToArray();

        if (creations.Length == 0)
        {
            request = null;
            return false;
        }

        if (!creations.Any(i => IsAddition(i, fileChanges)))
        {
            request = null;
            return false;
        }

        request = new FileOperationRequest(FileOperation.Add, newestFilePath, string.Empty) { IsFromReconciler = false };
        return true;
    }

    /// <summary>
    /// A Create counts as an addition when it opens the group or directly follows a Delete of the
    /// same path, e.g. Modify a, Delete a, Create a gives Add a.
    /// </summary>
    private static bool IsAddition(int additionIndex, List<FileChangeModel> fileChanges) =>
        additionIndex == 0 || // occasionally MAC does not send Delete event for atomic saves, but only two Create events with identical file path
        (fileChanges[additionIndex - 1].ChangeType == FileChangeType.Delete && fileChanges[additionIndex].FilePath == fileChanges[additionIndex - 1].FilePath);

    // when Remove event is sent by FS Watcher it means that it is final operation (no further Modify events are sent)
    private static bool TryGetDeleteOperation(
        List<FileChangeModel> fileChanges,
        string originalFilePath,
        [NotNullWhen(true)] out FileOperationRequest? request)
    {
        // Only the last change decides; the request names the path the file had before the batch.
        if (fileChanges.Last().ChangeType != FileChangeType.Delete)
        {
            request = null;
            return false;
        }

        request = new FileOperationRequest(FileOperation.Delete, originalFilePath, string.Empty) { IsFromReconciler = false };
        return true;
    }

    private static bool TryGetUpdateOperation(
        List<FileChangeModel> fileChanges,
        string originalFilePath,
        string newestFilePath,
        [NotNullWhen(true)] out FileOperationRequest? request)
    {
        // Any Modify yields one Update from the original to the newest path, which are equal when
        // no rename happened.
        if (!fileChanges.Any(f => f.ChangeType == FileChangeType.Modify))
        {
            request = null;
            return false;
        }

        request = new FileOperationRequest(FileOperation.Update, newestFilePath, originalFilePath) { IsFromReconciler = false };
        return true;
    }

    private static bool TryGetRenameOperation(
        List<FileChangeModel> fileChanges,
        string originalFilePath,
        string newestFilePath,
        [NotNullWhen(true)] out FileOperationRequest? request)
    {
        // The last Delete is never the final element here, because TryGetDeleteOperation has
        // already returned for that case, so index + 1 stays in range.
        var beforeRenameIndex = fileChanges.FindLastIndex(f => f.ChangeType == FileChangeType.Delete);

        // A Delete followed by a Create at a different path is the move pattern built by
        // GroupSingleFileChanges, and it takes precedence over an explicit Rename event.
        if (beforeRenameIndex != -1
            && fileChanges[beforeRenameIndex + 1].ChangeType == FileChangeType.Create
            && fileChanges[beforeRenameIndex].FilePath != fileChanges[beforeRenameIndex + 1].FilePath)
        {
            // non-atomic save
            request = new FileOperationRequest(FileOperation.NonAtomicSave, newestFilePath, originalFilePath) { IsFromReconciler = false };
            return true;
        }

        // Otherwise any Rename event in the group gives a Rename from the original to the newest
        // path.
        if (fileChanges.Any(f => f.ChangeType == FileChangeType.Rename))
        {
            request = new FileOperationRequest(FileOperation.Rename, newestFilePath, originalFilePath) { IsFromReconciler = false };
            return true;
        }

        request = null;
        return false;
    }

    /// <summary>
    /// Collapses a rename of the original to a backup, a rename of a temporary file to the original
    /// and a Delete of the backup into one Modify of the original. Example: Rename doc to doc.bak,
    /// Rename doc.tmp to doc, Delete doc.bak. The second rename finds the first by its old path
    /// doc, and the Delete of doc.bak exists. Every change touching doc.tmp or doc.bak is then
    /// removed and Modify doc is appended.
    /// </summary>
    private FileChangeModel[] HandleAtomicSaveOperations(FileChangeModel[] fileChanges)
    {
        // Working copy: removals change what later lookups see, while the loop still walks the
        // unmodified input array.
        var resultChanges = new List<FileChangeModel>(fileChanges);

        // iterate the renames in a reverse manner
        foreach (var rename in fileChanges.Where(x => x.ChangeType == FileChangeType.Rename).Reverse())
        {
            // find the corresponding rename for each of the renames
            var originalToBackupRename =
                resultChanges.FirstOrDefault(c => c.OldFilePath.Equals(rename.FilePath, StringComparison.OrdinalIgnoreCase));

            // if the corresponding rename exists, replace it with a modification on the original file - atomic save!
            if (originalToBackupRename != null
                && resultChanges.FirstOrDefault(x => x.ChangeType == FileChangeType.Delete && x.FilePath == originalToBackupRename.FilePath) != null)
            {
                var temporaryFilePath = rename.OldFilePath;
                var backupFilePath = originalToBackupRename.FilePath;

                // These path matches ignore case, while the Delete check above compares paths
                // exactly.
                resultChanges.RemoveAll(m => m.FilePath.Equals(temporaryFilePath, StringComparison.OrdinalIgnoreCase)
                                             || m.OldFilePath.Equals(temporaryFilePath, StringComparison.OrdinalIgnoreCase)
                                             || m.FilePath.Equals(backupFilePath, StringComparison.OrdinalIgnoreCase)
                                             || m.OldFilePath.Equals(backupFilePath, StringComparison.OrdinalIgnoreCase));
                // The Modify is appended at the end, so within its group it follows any remaining
                // changes for that path; it carries no old path.
                resultChanges.Add(new FileChangeModel(rename.FilePath, string.Empty, FileChangeType.Modify));
            }
        }
        return resultChanges.ToArray();
    }
}
