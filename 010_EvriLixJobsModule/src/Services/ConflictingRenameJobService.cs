/*
 * Finds rename jobs whose target path is already taken by a node in the file tree, and deletes the
 * cloud storage objects of the files being replaced. HandleConflictingRenameJobs first collects,
 * through GetConflictingRenameJobs, each job whose path maps to an existing FileTreeFile. It then
 * passes the file ids of those jobs to the cloud storage delete service. Errors are not thrown to
 * the caller: they are reported through the exception handler and stored on the affected jobs'
 * Failure property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.JobsModule.Services
{
    internal class ConflictingRenameJobService : IConflictingRenameJobService
    {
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
            ICloudStorageFileDeleteService fileDeleteService)
        {
            _syncRootPathProvider = syncRootPathProvider;
            _fileTreeManager = fileTreeManager;
            _exceptionHandler = exceptionHandler;
            _logger = logger;
            _fileDeleteService = fileDeleteService;
            _fileDeleteService = fileDeleteService;
        }

        /// <summary>
        /// Jobs with no conflict, and jobs that collide with a non-file node, are left untouched
        /// and unmarked.
        /// </summary>
        public async Task HandleConflictingRenameJobs(RenameJob[] renameJobs)
        {
            (RenameJob job, Guid id)[] renameJobsWithFileIds;

            try
            {
                renameJobsWithFileIds = GetConflictingRenameJobs(renameJobs);
            }
            catch (Exception e)
            {
                _exceptionHandler.HandleAsError(e, "An error occured while looking for conflicting rename jobs.");

                // A lookup failure can't be tied to one job, so every job in the batch gets the
                // same exception.
                foreach (var renameJob in renameJobs)
                {
                    renameJob.Failure = e;
                }

                return;
            }

            if (renameJobsWithFileIds.Length == 0)
            {
                return;
            }

            await DeleteFilesFromCloudStorage(renameJobsWithFileIds);
        }

        /// <summary>
        /// Returns pairs of job and existing file id. The list is sized for the worst case, where
        /// every job conflicts.
        /// </summary>
        private (RenameJob job, Guid fileId)[] GetConflictingRenameJobs(RenameJob[] renameJobs)
        {
            _logger.LogInformation("Looking for conflicting rename jobs.");
            var fileConflictingRenames = new List<(RenameJob job, Guid fileId)>(renameJobs.Length);
            var conflictingRenamesCount = 0;

            foreach (var renameJob in renameJobs)
            {
                // The job's path is a file system path, so it is converted to a tree path before
                // the lookup.
                var treePath = _syncRootPathProvider.ToTreePath(renameJob.Path);

                if (!_fileTreeManager.TryGetNodeWithPath(treePath, out var existingNode))
                {
                    continue;
                }

                // Counts every occupied target, including non-file nodes, so the log can report
                // how many of them are files.
                conflictingRenamesCount++;

                if (existingNode is FileTreeFile file)
                {
                    fileConflictingRenames.Add(new(renameJob, file.Id));
                }
            }

            if (conflictingRenamesCount > 0)
            {
                _logger.LogInformation("{ConflictingRenamesCount} conflicting rename jobs were found. {FileConflictingRenamesCount} out of them are file rename jobs.", conflictingRenamesCount, fileConflictingRenames.Count);
            }

            return fileConflictingRenames.ToArray();
        }

        /// <summary>
        /// When deletion throws, only the jobs in this list, the ones that replace a file, are
        /// marked failed. Other jobs in the batch get no failure.
        /// </summary>
        private async Task DeleteFilesFromCloudStorage((RenameJob job, Guid id)[] tuples)
        {
            try
            {
                // This is called with the default cancellation token, so the deletion can't be
                // cancelled from here.
                await _fileDeleteService.DeleteFiles(tuples.Select(t => t.id).ToArray());
            }
            catch (Exception e)
            {
                foreach (var renameJob in tuples.Select(t => t.job))
                {
                    renameJob.Failure = e;
                }

                _exceptionHandler.HandleAsError(e, "Failed to delete cloud storage files for replaced files.");
            }
        }
    }
}
