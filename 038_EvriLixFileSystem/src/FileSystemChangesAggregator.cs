using System.Diagnostics.CodeAnalysis;

using Microsoft.Extensions.Logging;

using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

using R3;

namespace EvriLix.FileSystem;

/// <summary>
/// Turns raw watcher notifications into grouped file operation requests, dropping any change whose
/// event time falls inside the latest reconciliation period.
/// </summary>
internal class FileSystemChangesAggregator : IFileAggregationResultSource
{
    private static readonly TimeSpan _batchThreshold = TimeSpan.FromSeconds(3);
    private static readonly TimeSpan _moveThreshold = TimeSpan.FromMilliseconds(100);
    private static readonly int _maxDegreeOfParallelism = 4;
    private const int MAX_BUFFER_SIZE = 100;

    private readonly Func<IEnumerable<IFileChangeFilter>> _fileChangeFiltersFactory;
    private readonly ILogger<FileSystemChangesAggregator> _logger;
    private readonly IExceptionHandler<FileSystemChangesAggregator> _exceptionHandler;

    public Observable<FileAggregationResult> FileAggregationResultObservable { get; }

    public FileSystemChangesAggregator(
        Func<IEnumerable<IFileChangeFilter>> fileChangeFiltersFactory,
        IFileSystemChangeSource filteredFileSystemChangeWatcher,
        IReconciliationProgressSource reconciliationProgress,
        ITimeProvidersSource timeProviderSource,
        ILogger<FileSystemChangesAggregator> logger,
        IExceptionHandler<FileSystemChangesAggregator> exceptionHandler
    )
    {
        _fileChangeFiltersFactory = fileChangeFiltersFactory;
        _logger = logger;
        _exceptionHandler = exceptionHandler;

        // Emits after 3 seconds with no new notification; it acts as the buffer boundary, so a
        // burst of changes is flushed together once it goes quiet.
        Observable<FileChangeModel> debouncedChanges = filteredFileSystemChangeWatcher.ChangesObservable.Debounce(_batchThreshold, timeProviderSource.Default);

        // WithLatestFrom emits nothing until the reconciliation source has produced at least one
        // period, so earlier changes are dropped rather than buffered.
        FileAggregationResultObservable = filteredFileSystemChangeWatcher.ChangesObservable
            .WithLatestFrom(reconciliationProgress.ReconciliationProgressObservable, (change, period) => (change, period))
            .Where(t => t.change.EventTime < t.period.Start || t.change.EventTime > t.period.End)
            .Select(t => t.change)
            .BufferUniqueByBoundaryOrCount(debouncedChanges, MAX_BUFFER_SIZE, FileChangeModel.DefaultComparer)
            .SelectAwait(async (fileChanges, ct) => await Task.Run(() => HandleFileChanges(fileChanges)), AwaitOperation.SequentialParallel, false, false, maxConcurrent: _maxDegreeOfParallelism)
            .Where(r => !r.IsEmpty())
            .Publish()
            .RefCount();
    }

    /// <summary>
    /// Never throws: any failure is reported to the exception handler and turned into an empty
    /// result, which the pipeline then drops.
    /// </summary>
    private FileAggregationResult HandleFileChanges(FileChangeModel[] fileChanges)
    {
        try
        {
            _logger.LogInformation("Processing {Count} change notifications", fileChanges.Length);

            // The factory is called once per batch, so every request in a batch is judged against
            // the same filter set.
            IEnumerable<IFileChangeFilter> fileChangeFilters = _fileChangeFiltersFactory();

            // Do the main processing
            (FileOperationRequest[] currentFileChanges, FileOperationRequest[] filteredOutFileChanges) =
                GroupSingleFileChanges(HandleAtomicSaveOperations(fileChanges))
                    .Values
                    .ToArray()
                    .SelectMany(HandleSingleFileChanges).ToArray()
                    .Split(file => ShouldBeProcessed(file, fileChangeFilters));

            _logger.LogInformation("Aggregated files to {Changed} Changed and {Filtered} Filtered out",
                currentFileChanges.Length,
                filteredOutFileChanges.Length
            );

            return new FileAggregationResult
            {
                AggregatedFileChanges = currentFileChanges,
                FilteredOutFileChanges = filteredOutFileChanges,
            };
        }
        catch (Exception exception)
        {
            _exceptionHandler.HandleAsError(exception, "Exception caught when handling file changes.");
            return FileAggregationResult.CreateEmpty();
        }
    }

    /// <summary>
    /// A request is processed only if every filter accepts it; with no filters All returns true,
    /// and a filter that throws sends the request to the filtered-out set.
    /// </summary>
    private bool ShouldBeProcessed(FileOperationRequest file, IEnumerable<IFileChangeFilter> fileChangeFilters)
    {
        try
        {
            return fileChangeFilters.All(x => x.ShouldBeProcessed(file));
        }
        catch (Exception exception)
        {
            _exceptionHandler.HandleAsError(exception, $"Could not check a file for processing {file.OperationType}");
            return false;
        }
    }

    /// <summary>
    /// Expects a non-empty list; a file that appears and disappears within one batch needs no
    /// request at all.
    /// </summary>
    private static bool IsNewFileDeleted(List<FileChangeModel> fileChanges) =>
        fileChanges[0].ChangeType == FileChangeType.Created &&
        fileChanges.Last().ChangeType == FileChangeType.Deleted;

    /// <summary>
    /// Precedence is delete, then add, then move or rename plus update, so a delete hides any
    /// earlier add or edit of the same file.
    /// </summary>
    private static FileOperationRequest[] HandleSingleFileChanges(List<FileChangeModel> fileChanges)
    {
        if (IsNewFileDeleted(fileChanges))
        {
            return [];
        }

        FileChangeModel first = fileChanges[0];
        // A group that starts with a rename is keyed by its new path, so the path before the
        // rename is taken from OldFilePath.
        string originalFilePath = string.IsNullOrEmpty(first.OldFilePath) ? first.FilePath : first.OldFilePath;
        string newestFilePath = fileChanges.Last().FilePath;

        //check for delete - if there is any delete please return that only request
        if (TryGetDeleteOperation(fileChanges, originalFilePath, out FileOperationRequest? deleteRequest))
        {
            return [deleteRequest];
        }
        //check for add - if there is any add mark whole thing as add
        if (TryGetAddOperation(fileChanges, newestFilePath, out FileOperationRequest? addRequest))
        {
            return [addRequest];
        }

        List<FileOperationRequest> fileOperationRequests = new List<FileOperationRequest>(2);

        if (TryGetRenameOperation(fileChanges, originalFilePath, newestFilePath, out FileOperationRequest? contentRequest))
        {
            fileOperationRequests.Add(contentRequest);
        }

        //check for update
        if (TryGetUpdateOperation(fileChanges, originalFilePath, newestFilePath, out FileOperationRequest? detected))
        {
            fileOperationRequests.Add(detected);
        }

        return fileOperationRequests.ToArray();
    }

    /// <summary>
    /// Groups changes by the file's current path, re-keying a group whenever a rename or a quick
    /// delete-and-create carries it to a new path.
    /// </summary>
    private static Dictionary<string, List<FileChangeModel>> GroupSingleFileChanges(IEnumerable<FileChangeModel> fileChanges)
    {
        Dictionary<string, List<FileChangeModel>> changes = new Dictionary<string, List<FileChangeModel>>();
        Dictionary<string, FileChangeModel> recentlyDeletedFileChanges = new Dictionary<string, FileChangeModel>();

        foreach (FileChangeModel item in fileChanges)
        {
            if (item.ChangeType == FileChangeType.Deleted)
            {
                // Remembered by file name only, so a later Created with the same name in another
                // folder can be paired with it as a move.
                recentlyDeletedFileChanges[item.FileName] = item;
            }

            if (item.ChangeType == FileChangeType.Created
                && recentlyDeletedFileChanges.TryGetValue(item.FileName, out FileChangeModel? deletedChange) is true)
            {
                // let's consider this as Rename Detection
                if (item.EventTime.Subtract(deletedChange.EventTime) <= _moveThreshold)
                {
                    changes.RenameKey(deletedChange.FilePath, item.FilePath);
                    changes[item.FilePath].Add(item);
                    continue;
                }
            }

            //first event at all, most likely not an atomic save - let's add it
            if (string.IsNullOrEmpty(item.OldFilePath) && !changes.ContainsKey(item.FilePath))
            {
                changes[item.FilePath] = [item];
            }

            //this could potentially be a rename
            else if (!string.IsNullOrEmpty(item.OldFilePath)
                     && changes.ContainsKey(item.OldFilePath))
            {
                //rename key in dictionary
                changes.RenameKey(item.OldFilePath, item.FilePath);

                //let's add the change for futher processing
                changes[item.FilePath].Add(item);
            }

            //file has been moved from another folder
            else if (!string.IsNullOrEmpty(item.OldFilePath) && !changes.ContainsKey(item.OldFilePath))
            {
                // The old path has no group in this batch, so the rename starts a new group under
                // the new path.
                changes[item.FilePath] = [item];
            }

            else
            {
                //we cannot be sure if the first created event is not an atomic safe operation
                //first Created event could be an atomic save so we need to consider this case as well
                changes[item.FilePath].Add(item);
            }
        }

        return changes;
    }

    private static bool TryGetAddOperation(
        List<FileChangeModel> fileChanges, string newestFilePath, [NotNullWhen(true)] out FileOperationRequest? request)
    {
        // Indexes of every Created event; the group counts as an add if any of them is a real
        // addition.
        int[] afterBuriedCreations = fileChanges.Select((item, index) => new { Item = item, Index = index })
            .Where(x => x.Item.ChangeType == FileChangeType.Created)
            .Select(x => x.Index)
            .ToArray();

        if (afterBuriedCreations.Length == 0)
        {
            request = null;
            return false;
        }

        if (!afterBuriedCreations.Any(i => IsAddition(i, fileChanges)))
        {
            request = null;
            return false;
        }

        request = new FileOperationRequest(FileOperation.AddFile, newestFilePath, string.Empty) { IsFromReconciler = false };
        return true;
    }

    /// <summary>
    /// A Created counts as an addition when it opens the group, or when it directly follows a
    /// Deleted of the same path (replaced, not moved).
    /// </summary>
    private static bool IsAddition(int additionIndex, List<FileChangeModel> fileChanges)
    {
        if (additionIndex == 0)
        {
            return true;
        }

        FileChangeModel previous = fileChanges[additionIndex - 1];

        return previous.ChangeType == FileChangeType.Deleted && fileChanges[additionIndex].FilePath == previous.FilePath;
    }

    private static bool TryGetDeleteOperation(List<FileChangeModel> fileChanges, string originalFilePath, [NotNullWhen(true)] out FileOperationRequest? request)
    {
        //delete operation is the simplest one - if the last change item is an delete (which is sorted earlier), then the whole state was resolved as deleted
        if (fileChanges.Last().ChangeType != FileChangeType.Deleted)
        {
            request = null;
            return false;
        }

        request = new FileOperationRequest(FileOperation.DeleteFile, originalFilePath, string.Empty) { IsFromReconciler = false };
        return true;
    }

    private static bool TryGetUpdateOperation(
        List<FileChangeModel> fileChanges, string originalFilePath, string newestFilePath,
        [NotNullWhen(true)] out FileOperationRequest? request)
    {
        //if the newest item is changed then we need to mark as changed
        if (!fileChanges.Any(f => f.ChangeType == FileChangeType.Changed))
        {
            request = null;
            return false;
        }

        request = new FileOperationRequest(FileOperation.UpdateContents, newestFilePath, originalFilePath) { IsFromReconciler = false };
        return true;
    }

    private static bool TryGetRenameOperation(List<FileChangeModel> fileChanges, string originalFilePath, string newestFilePath, [NotNullWhen(true)] out FileOperationRequest? request)
    {
        int lastDeleteIndex = fileChanges.FindLastIndex(f => f.ChangeType == FileChangeType.Deleted);
        // A Deleted directly followed by a Created at a different path means the file was moved;
        // this takes priority over a plain rename.
        if (lastDeleteIndex != -1 && fileChanges[lastDeleteIndex + 1].ChangeType == FileChangeType.Created
                                  && fileChanges[lastDeleteIndex].FilePath != fileChanges[lastDeleteIndex + 1].FilePath)
        {
            request = new FileOperationRequest(FileOperation.MoveFile, newestFilePath, originalFilePath) { IsFromReconciler = false };
            return true;
        }

        //check for rename (new files are not renamed, new files are added)
        if (fileChanges.Any(f => f.ChangeType == FileChangeType.Renamed))
        {
            request = new FileOperationRequest(FileOperation.RenameFile, newestFilePath, originalFilePath) { IsFromReconciler = false };
            return true;
        }

        request = null;
        return false;
    }

    /// <summary>
    ///     Atomic save is a operation which is performed when an application wants to save a file and safely replace with
    ///     save operation.
    ///     It works like following:
    ///     Changed("Dir/Some.txt")
    ///     Changed("Dir/Some.txt")
    ///     Changed("Dir/Some.txt")
    ///     Deleted("Dir/Some.txt")
    ///     Created("Dir/~SOME.TMP")
    ///     Renamed("Dir/Some.txt" -> "Dir/SOME.TMP")
    ///     Renamed("Dir/~SOME.TMP" -> "Dir/Some.txt")
    ///     And then for the remote files we would want to mark this as
    ///     Instead of having:
    ///     Renaming SOME.TMP to SOME.TXT on remote (even if it was deleted before on remote)
    ///     So we want to translate above sequence to following events:
    ///     Changed("Dir/Some.txt")
    ///     Changed("Dir/Some.txt")
    ///     Changed("Dir/Some.txt")
    /// </summary>
    private FileChangeModel[] HandleAtomicSaveOperations(FileChangeModel[] fileChanges)
    {
        List<FileChangeModel> newFileChangesList = new List<FileChangeModel>(fileChanges);

        //iteration from the end to find the first Rename event
        foreach (FileChangeModel rename in fileChanges.Where(x => x.ChangeType == FileChangeType.Renamed).Reverse())
        {
            //get the next rename on which we have a found rename "FullPath"
            FileChangeModel? originalToBackupRename = newFileChangesList.FirstOrDefault(c => c.OldFilePath.Equals(rename.FilePath, StringComparison.OrdinalIgnoreCase));
            if (originalToBackupRename == null)
            {
                continue;
            }

            //get a deletion of "Dir/Some.txt"
            if (newFileChangesList.FirstOrDefault(x =>
                    x.ChangeType == FileChangeType.Deleted && x.FilePath == originalToBackupRename.FilePath) == null)
            {
                continue;
            }

            string temporaryFilePath = rename.OldFilePath;
            string backupFilePath = originalToBackupRename.FilePath;

            // Drops every event touching the temporary or backup path, which also removes the
            // Deleted of the backup.
            newFileChangesList.RemoveAll(m =>
                m.FilePath.Equals(temporaryFilePath, StringComparison.OrdinalIgnoreCase) ||
                m.OldFilePath.Equals(temporaryFilePath, StringComparison.OrdinalIgnoreCase) ||
                m.FilePath.Equals(backupFilePath, StringComparison.OrdinalIgnoreCase) ||
                m.OldFilePath.Equals(backupFilePath, StringComparison.OrdinalIgnoreCase)
            );

            // Stands in for the whole save sequence with one Changed on the final path; it is
            // appended at the end of the list.
            newFileChangesList.Add(new FileChangeModel(rename.FilePath, string.Empty, FileChangeType.Changed));
        }

        //return "Dir\Some.txt" Changed.
        return newFileChangesList.ToArray();
    }
}
