/*
 * Applies a batch of jobs to a cloned file tree and pushes the resulting nodes, grouped by locker,
 * to the remote item update service. PersistJobs holds the shared tree update lock, reloads the
 * tree, lets the modifier change the clone, and sends only jobs without a Failure onward.
 * GetUpdatedLockerTrees turns those jobs into per-locker node sets, marking jobs of uncached
 * lockers as failed. Any exception is recorded on every job that has no failure yet. Afterwards
 * the tree is reloaded and the last synced versions are saved, except when no job succeeded,
 * because the early return skips both steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core.Extensions.Synchronization;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared;

namespace EvriLix.JobsModule.Services
{
    internal class JobsPersistorToFileTree : IJobsPersistorToFileTree
    {
        private readonly TreeUpdateSynchronizer _treeUpdateSynchronizer;

        private readonly IFileTreeModifier _fileTreeModifier;
        private readonly ILockersRepository _lockersRepository;
        private readonly IFileTreeManager _fileTreeManager;
        private readonly IItemUpdateService _itemUpdateService;
        private readonly ILogger<JobsPersistorToFileTree> _logger;
        private readonly IFileTreeVersionManager _fileTreeVersionManager;
        private readonly IExceptionHandler<JobsPersistorToFileTree> _exceptionHandler;

        public JobsPersistorToFileTree(
            ILockersRepository lockersRepository,
            IFileTreeManager fileTreeManager,
            IItemUpdateService itemUpdateService,
            IFileTreeModifier fileTreeModifier,
            ILogger<JobsPersistorToFileTree> logger,
            IFileTreeVersionManager fileTreeVersionManager,
            IExceptionHandler<JobsPersistorToFileTree> exceptionHandler,
            TreeUpdateSynchronizer treeUpdateSynchronizer)
        {
            _lockersRepository = lockersRepository;
            _fileTreeManager = fileTreeManager;
            _itemUpdateService = itemUpdateService;
            _fileTreeModifier = fileTreeModifier;
            _exceptionHandler = exceptionHandler;
            _logger = logger;
            _fileTreeVersionManager = fileTreeVersionManager;
            _treeUpdateSynchronizer = treeUpdateSynchronizer;
        }

        public async Task PersistJobs(IReadOnlyCollection<Job> jobs, CancellationToken cancellationToken = default)
        {
            try
            {
                // The wait ignores the caller's token, so cancellation cannot abort it. The lock
                // is scoped to the try block, so it is released on the early return or an
                // exception before the refetch below runs.
                using var _ = await _treeUpdateSynchronizer.LockAsync(CancellationToken.None);

                await _fileTreeManager.LoadTree();

                _logger.LogInformation("Processing the tree. Total jobs in the batch: {JobsCount}", jobs.Count);
                // The modifier works on the tree returned by DeepCloneTree. The manager's own tree
                // is only refreshed by the reload after the try block.
                var updatedTree = _fileTreeManager.DeepCloneTree();

                _fileTreeModifier.ModifyTree(updatedTree, jobs);

                // Filtering happens after ModifyTree, so any job carrying a Failure at this point
                // is left out of the remote update.
                var successfulJobs = jobs.Where(j => j.Failure == null).ToArray();
                if (successfulJobs.Length == 0)
                {
                    return;
                }

                _logger.LogInformation("Updating the remote tree with {JobsCount} jobs.", successfulJobs.Length);
                // Jobs whose locker is not cached get a failure inside this call and are not sent.
                var lockerTrees = GetUpdatedLockerTrees(updatedTree, successfulJobs);
                await _itemUpdateService.UpdateTreeItems(lockerTrees);
            }
            catch (TaskCanceledException taskCanceled)
            {
                // Cancellation is only logged, not passed to the exception handler. The wrapped
                // exception goes only on jobs without a failure, so failures set earlier by
                // ModifyTree or the locker lookup are kept.
                _logger.LogError(taskCanceled, "Job persistor to tree was cancelled/timed out.");
                // in some cases we will have a failure already, so it's not our responsibility to react to the jobs
                foreach (var job in jobs.Where(j => j.Failure == null))
                {
                    job.Failure = new FileTreeUpdateException(taskCanceled);
                }
            }
            catch (TreeUpdateExceededSizeException treeUpdateExceededSizeException)
            {
                _exceptionHandler.HandleAsError(treeUpdateExceededSizeException,
                    "Failed to update the file tree due to exceeding size.");
                // in some cases we will have a failure already, so it's not our responsibility to react to the jobs
                foreach (var job in jobs.Where(j => j.Failure == null))
                {
                    // Size and timeout exceptions are stored on the jobs as they are.
                    // Cancellations and other exceptions are wrapped in FileTreeUpdateException
                    // instead.
                    job.Failure = treeUpdateExceededSizeException;
                }
            }
            catch (TreeUpdateExceededTimeoutException treeUpdateExceededTimeoutException)
            {
                _exceptionHandler.HandleAsError(treeUpdateExceededTimeoutException,
                    "Failed to update the file tree due to timeout.");
                // in some cases we will have a failure already, so it's not our responsibility to react to the jobs
                foreach (var job in jobs.Where(j => j.Failure == null))
                {
                    job.Failure = treeUpdateExceededTimeoutException;
                }
            }
            catch (Exception e)
            {
                _exceptionHandler.HandleAsError(e, "Failed to update the file tree for jobs.");
                // in some cases we will have a failure already, so it's not our responsibility to react to the jobs
                foreach (var job in jobs.Where(j => j.Failure == null))
                {
                    job.Failure = new FileTreeUpdateException(e);
                }
            }

            // Runs after any caught error too, so the manager reloads even when the update failed.
            // Errors from the reload are swallowed, but SaveLastSyncedFileTreeVersions is
            // unguarded and can throw to the caller.
            await SafeFileTreeRefetch();
            await _fileTreeVersionManager.SaveLastSyncedFileTreeVersions();
        }

        /// <summary>
        /// Keys are the cached Locker objects, not ids. Each value is every node in the tree with
        /// that locker id, not only the nodes the jobs touched.
        /// </summary>
        private Dictionary<Locker, IEnumerable<FileTreeNode>> GetUpdatedLockerTrees(
            Dictionary<Guid, FileTreeNode> fileTree, IEnumerable<Job> jobs)
        {
            var lockerTrees = new Dictionary<Locker, IEnumerable<FileTreeNode>>();
            foreach (var group in GetJobsGroupedByLocker(jobs))
            {
                if (!_lockersRepository.TryGetCachedLocker(group.Key, out var cachedLocker))
                {
                    foreach (var job in group)
                    {
                        job.Failure = new RemoteLockerNotFoundException(group.Key);
                    }

                    _logger.LogWarning(
                        "Failed to find the locker {LockerId} during the tree item update process.",
                        group.Key
                    );
                    continue;
                }

                // Lazy query: the filter and path rewrite run when the update service enumerates
                // it. The record with-expression yields copies, so nodes in fileTree keep their
                // paths.
                var items = fileTree.Values.Where(node => node.LockerId == group.Key)
                    .Select(node => node with { Path = ToBackendTreePath(node.Path) });

                lockerTrees.Add(cachedLocker, items);
            }

            return lockerTrees;
        }

        /// <summary>
        /// Swallows every exception so a failed reload cannot mask the outcome already recorded on
        /// the jobs.
        /// </summary>
        private async Task SafeFileTreeRefetch()
        {
            try
            {
                await _fileTreeManager.LoadTree();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Drops the first path segment. For example, "abc/docs/a.txt" becomes "docs/a.txt", and a
        /// path with no slash such as "abc" becomes the empty string.
        /// </summary>
        private static string ToBackendTreePath(string path)
        {
            var slashIndex = path.IndexOf('/');
            if (slashIndex == -1)
            {
                return "";
            }

            return path.Substring(slashIndex + 1);
        }

        private static IEnumerable<IGrouping<Guid, Job>> GetJobsGroupedByLocker(IEnumerable<Job> jobs)
        {
            return jobs.GroupBy(x => x.LockerId);
        }
    }
}
