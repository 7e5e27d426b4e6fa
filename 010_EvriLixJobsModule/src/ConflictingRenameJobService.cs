using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

/// <summary>
/// When a rename job cover the second part of a conflicting rename sequence, the received replaced file should be deleted from cloud
/// storage to clean up unused locker items. The <see cref="HandleConflictingRenameJobs"/> method does exactly that.
/// You can read more about this scenario in the remarks of the aforementioned method.
/// </summary>
/// <example>
/// <code>
/// conflicting sequence Rename;X/a.txt;X/b.txt => Rename;X/c.txt;X/a.txt
/// Before: (on server) { a.txt; b.txt }
/// After: (on server) { c.txt; b.txt }
/// </code>
/// </example>
internal class ConflictingRenameJobService : IConflictingRenameJobService {
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly IFileTreeManager _fileTreeManager;
    private readonly IExceptionHandler<ConflictingRenameJobService> _exceptionHandler;
    private readonly ILogger<ConflictingRenameJobService> _logger;
    private readonly ICloudStorageFileDeleteService _fileDeleteService;

    public ConflictingRenameJobService(
        ISyncRootPathProvider syncRootPathProvider,
        IFileTreeManager fileTreeManager,
        IExceptionHandler<ConflictingRenameJobService> exceptionHandler,
        ILogger<ConflictingRenameJobService> logger,
        ICloudStorageFileDeleteService fileDeleteService) {
        _syncRootPathProvider = syncRootPathProvider;
        _fileTreeManager = fileTreeManager;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
        _fileDeleteService = fileDeleteService;
    }

    /// <summary>
    /// Detects conflicting rename jobs and deletes the files on the server from the replaced name.
    /// </summary>
    /// <remarks>
    /// A conflicting rename occurs when a file is renamed to the name of another EXISTING file.
    /// The replaced files are deleted from cloud storage to clean up unused locker items.
    /// </remarks>
    public async Task HandleConflictingRenameJobs(RenameJob[] renameJobs) {
        (RenameJob RenameJob, Guid FileId)[] renameJobsToDeleteFiles;
        try {
            // Detection errors must not escape, since the caller would then get no signal about
            // which jobs failed.
            renameJobsToDeleteFiles = GetConflictingRenameJobs(renameJobs);
        } catch (Exception e) {
            _exceptionHandler.HandleAsError(e, $"An error occured while looking for conflicting rename jobs.");

            // the Failure of every job is set here, otherwise they will be left in an undefined state
            foreach (var job in renameJobs) {
                // Every job gets the same exception because detection failed as a whole and no
                // single job can be blamed.
                job.Failure = e;
            }

            return;
        }

        // With no file conflicts, cloud storage is never called.
        if (renameJobsToDeleteFiles.Length == 0) return;
        await DeleteFilesFromCloudStorage(renameJobsToDeleteFiles);
    }

    private (RenameJob RenameJob, Guid FileId)[] GetConflictingRenameJobs(RenameJob[] renameJobs) {
        _logger.LogInformation("Looking for conflicting rename jobs.");
        var renameJobsToDeleteFiles = new List<(RenameJob, Guid)>(renameJobs.Length);
        var conflictingRenamesCount = 0;
        foreach (var j in renameJobs) {
            // A rename counts as conflicting when its target path already holds a node in the
            // local tree, meaning the rename overwrites an existing item.
            var nodeTreePath = _syncRootPathProvider.ToTreePath(j.Path);
            if (!_fileTreeManager.TryGetNodeWithPath(nodeTreePath, out var fileTreeNode)) continue;
            // Folders are counted here, before the type check, so the log can show how many of the
            // conflicts involve files.
            conflictingRenamesCount++;

            if (fileTreeNode is not FileTreeFile file) continue; // we don't want to delete folders when a conflicting rename occurs

            renameJobsToDeleteFiles.Add((j, file.Id));
        }

        if (conflictingRenamesCount > 0) {
            _logger.LogInformation("{ConflictingRenamesCount} conflicting rename jobs were found. {FileConflictingRenamesCount} out of them are file rename jobs.", conflictingRenamesCount, renameJobsToDeleteFiles.Count);
        }

        return renameJobsToDeleteFiles.ToArray();
    }

    private async Task DeleteFilesFromCloudStorage((RenameJob RenameJob, Guid FileId)[] tuples) {
        try {
            // All replaced files are deleted in one batch, so a single failure marks every job in
            // the batch as failed.
            await _fileDeleteService.DeleteFiles(tuples.Select(t => t.FileId).ToArray());
        } catch (Exception e) {
            foreach (var job in tuples.Select(t => t.RenameJob)) {
                job.Failure = e;
            }

            _exceptionHandler.HandleAsError(e, $"Failed to delete cloud storage files for replaced files.");
        }
    }
}
