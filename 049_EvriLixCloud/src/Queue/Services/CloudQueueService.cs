/*
 * Runs cloud work for lockers one item at a time from a shared in-memory queue. The Add methods
 * wrap events or actions in QueueItems and hand them to PushItemToQueue. Under a semaphore, it
 * applies the validators and the duplicate-sync check, marks the locker Syncing and enqueues the
 * item, then starts RunQueue in the background when no run is active. RunQueue holds a static
 * semaphore, checks connectivity and drains items by priority and then by creation date,
 * publishing sync status and completion notifications. Connection-loss notifications and Stop
 * cancel the current run and empty the queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Cloud.Attributes;
using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.Enum;
using EvriLix.Cloud.Enums;
using EvriLix.Cloud.Messages;
using EvriLix.Cloud.Models;
using EvriLix.Cloud.Queue.Commands;
using EvriLix.Cloud.Queue.Enums;
using EvriLix.Cloud.Queue.Interfaces;
using EvriLix.Cloud.Queue.Services;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.Cloud;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Synchronization;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.Events;
using EvriLix.Logging.Interfaces;
using static EvriLix.Core.Extensions.EnumExtensions;
using StringExtensions = EvriLix.Core.Extensions.StringExtensions;

namespace EvriLix.Cloud.Queue.Services
{
    /// <summary>
    /// Besides the queue interfaces, it receives the MediatR notifications InternetConnectionLost
    /// and StopCloudQueue, which end queued work.
    /// </summary>
    public class CloudQueueService : ICloudQueueService, ICloudQueueRunner,
        MediatR.INotificationHandler<InternetConnectionLost>,
        MediatR.INotificationHandler<StopCloudQueue>
    {
        /// <summary>
        /// Items leave this collection through GetNextQueueItem, DropQueuedItems or Stop.
        /// </summary>
        private readonly SynchronizedCollection<QueueItem> _queue = new SynchronizedCollection<QueueItem>();
        private readonly IMelranexLogger _logger;

        private readonly ICloudRunService _cloudRunService;
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly IConnectivityService _connectivityService;
        private readonly MediatR.IMediator _mediator;
        private readonly ICloudService _cloudService;
        private readonly ITaskManager _taskManager;

        private readonly ICloudQueueItemValidator[] _cloudQueueItemValidators;

        // Used to wait for pending sync tasks to end, especially while doing the Sign Out operation
        private static readonly SemaphoreSlim _queueSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Static, so pushes from all instances are serialized; validation, the duplicate check and
        /// the add happen as one step relative to other pushes.
        /// </summary>
        private static readonly SemaphoreSlim _addEventInProgress = new SemaphoreSlim(1, 1);

        // Used to allow users to cancel syncing during migration. Reset to null when the run queue ends.
        private CancellationTokenSource _queueCancellationTokenSource;

        /// <summary>
        /// Set true only inside RunQueueSynchronized. While RunQueue waits on the semaphore or
        /// checks connectivity it is false, so pushes in that window schedule another RunQueue,
        /// which then waits on the semaphore.
        /// </summary>
        private bool _isQueueRunning;
        public bool IsQueueEmpty => _queue.Count == 0;
        public bool IsQueueRunning => _isQueueRunning;

        public CloudQueueService(
            ITrayLockerManager trayLockerManager,
            IConnectivityService connectivityService,
            ICloudRunService cloudRunService,
            MediatR.IMediator mediator,
            ICloudService cloudService,
            ITaskManager taskManager,
            IEnumerable<ICloudQueueItemValidator> cloudQueueItemValidators,
            IMelranexLogger logger)
        {
            _trayLockerManager = trayLockerManager;
            _connectivityService = connectivityService;
            _cloudRunService = cloudRunService;
            _mediator = mediator;
            _cloudService = cloudService;
            _taskManager = taskManager;
            _logger = logger;

            // A null validator list becomes an empty array, and then every item passes validation.
            _cloudQueueItemValidators = cloudQueueItemValidators?.ToArray() ?? Array.Empty<ICloudQueueItemValidator>();
        }

        /// <summary>
        /// These four wrappers differ only in the callback and files they forward to
        /// AddLockerEvent.
        /// </summary>
        public async Task AddEventWithLocker(EventEnum type, Locker locker)
        {
            await AddLockerEvent(type, locker);
        }

        public async Task AddEventWithFiles(EventEnum type, Locker locker,
            IEnumerable<SimplifiedNLCloudFile> files)
        {
            await AddLockerEvent(type, locker, null, files);
        }

        public async Task AddEventWithFilesAndCallback(EventEnum type, Locker locker,
            IEnumerable<SimplifiedNLCloudFile> files, Action<Result<Locker>> callback)
        {
            await AddLockerEvent(type, locker, callback, files);
        }

        public async Task AddEventWithCallback(EventEnum type, Locker locker, Action<Result<Locker>> callback)
        {
            await AddLockerEvent(type, locker, callback);
        }

        public async Task AddMigrationEvent(EventEnum type, Locker locker, IEnumerable<SimplifiedNLCloudFile> files, Action<Result<Locker>> callback)
        {
            try
            {
                // The item prefers the tray manager's locker with the same path, ignoring case,
                // and falls back to the given locker. The action still runs with the passed
                // locker. A null locker is tolerated here, unlike in AddLockerEvent.
                var item = GetLocker(locker?.Path) ?? locker;
                await PushItemToQueue(new QueueItem
                {
                    Item = item,
                    Type = type,
                    Action = qi => _cloudRunService.Run(type, locker, callback, files),
                    Callback = callback,
                    Origin = ItemOrigin.Migration
                });
            }
            catch (Exception ex)
            {
                // Only exceptions reach the callback; items rejected by validators or by
                // CanAddItem are dropped silently.
                callback?.Invoke(Result.Fail<Locker>(ex.Message));
                _logger.Error($"Failed to add migration event of type {type} to queue", ex);
            }
        }

        /// <summary>
        /// These items carry an explicit priority and target id but no locker, so pushing them
        /// marks no locker Syncing. Errors are only logged, and the callback is not invoked on
        /// failure.
        /// </summary>
        public async Task AddAction(ItemPriority priority, Guid targetLockerId,
            Func<QueueItem, Task> action, EventEnum eventType, Action<Result<Locker>> callback = null)
        {
            try
            {
                var item = new QueueItem
                {
                    TargetLockerID = targetLockerId,
                    Priority = priority,
                    Action = action,
                    Type = eventType,
                    Callback = callback
                };
                await PushItemToQueue(item);
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to Add event of priority {priority} to the queue", ex);
            }
        }

        private async Task AddLockerEvent(EventEnum type, Locker locker,
            Action<Result<Locker>> callback = null,
            IEnumerable<SimplifiedNLCloudFile> files = null)
        {
            try
            {
                // locker.Path is dereferenced directly, so a null locker throws; the catch below
                // then passes the exception message to the callback.
                var item = GetLocker(locker.Path) ?? locker;
                await PushItemToQueue(new QueueItem
                {
                    Item = item,
                    Type = type,
                    Action = qi => _cloudRunService.Run(type, locker, callback, files),
                    Callback = callback
                });
            }
            catch (Exception ex)
            {
                callback?.Invoke(Result.Fail<Locker>(ex.Message));
                _logger.Error($"Failed to Add event of type {type} to queue", ex);
            }
        }

        private async Task PushItemToQueue(QueueItem item)
        {
            await _addEventInProgress.WaitAsync();

            try
            {
                // A rejected item gets no callback and no status change, but the finally block
                // below can still start a run for items already queued.
                if (_cloudQueueItemValidators.Any(v => !v.IsValid(item)))
                    return;
                
                if (!CanAddItem(item))
                    return;
               
                var locker = item.Item;
                if (locker != null)
                    _trayLockerManager.UpdateLockerSyncStatus(locker, LockerStatus.Syncing);

                _logger.Info($"Putting `{item.Type}` item to the cloud queue. ID: `{item.TargetLockerID}`");
                _queue.Add(item);
            }
            finally
            {
                // Released before the run decision, so a RunQueue started here never waits on this
                // semaphore.
                _addEventInProgress.Release();

                // The check runs even when the item was rejected or an exception occurred;
                // RunQueue returns at once if the queue is empty.
                if (!IsQueueRunning)
                {
                    // While a cancelled run is still winding down, no new run is started; items
                    // added then get a new run when that run ends.
                    if (_queueCancellationTokenSource == null || !_queueCancellationTokenSource.IsCancellationRequested)
                        _taskManager.RunInBackground(RunQueue);
                }
            }
        }

        /// <summary>
        /// Example: while a Sync item with target id X is queued, another Sync with target id X is
        /// refused, but a Sync for another id or any non-Sync item is accepted.
        /// </summary>
        private bool CanAddItem(QueueItem item)
        {
            // As we don't have data about what item is being processed at any given time we need to make sure the SYNC Events do not collide with each other. This is a crude workaround but can be fully resolved by formalizing a Queue pattern.
            return item.Type != EventEnum.Sync || !_queue.Any(
                       x => x.TargetLockerID == item.TargetLockerID && x.Type == EventEnum.Sync);
        }

        private async Task RunQueue()
        {
            // The first check skips waiting on the semaphore; the second is needed because the
            // previous run may have emptied the queue meanwhile.
            if (IsQueueEmpty) return;

            using (await _queueSemaphore.LockAsync())
            {
                if (IsQueueEmpty) return;

                // With no connection, every pending item is dropped without invoking its action;
                // their lockers leave Syncing and the callbacks passed with those items get the failure.
                if (!await _connectivityService.CheckConnection(true))
                {
                    _logger.Info("Internet connection problems detected while executing queue operations, clearing the cloud queue.");
                    DropQueuedItems();
                    return;
                }

                try
                {
                    // Each run gets its own token source, which Handle and Stop cancel.
                    _queueCancellationTokenSource = new CancellationTokenSource();
                    await RunQueueSynchronized(_queueCancellationTokenSource.Token);
                    // By now RunQueueSynchronized has reset the flag, so this publishes the
                    // not-running status.
                    await _mediator.Publish(new UpdateAggregatedSyncStatus(IsQueueRunning));
                    // Also published after a cancelled or failed run, because RunQueueSynchronized
                    // catches those exceptions.
                    await _mediator.Publish(new SyncQueueCompleted());
                }
                finally
                {
                    _queueCancellationTokenSource?.Dispose();
                    // Clearing the field lets PushItemToQueue start runs again after a cancelled
                    // run.
                    _queueCancellationTokenSource = null;

                    // Items added while this run was ending were not started by their push.
                    if (!IsQueueEmpty)
                        _taskManager.RunInBackground(RunQueue);
                }
            }
        }

        private async Task RunQueueSynchronized(CancellationToken cancellationToken)
        {
            try
            {
                _isQueueRunning = true;
                await _mediator.Publish(new UpdateAggregatedSyncStatus(IsQueueRunning), cancellationToken);

                do
                {
                    // Cancellation is checked only between items; the action in progress does not
                    // receive the token and runs to completion.
                    cancellationToken.ThrowIfCancellationRequested();

                    var item = GetNextQueueItem();

                    _logger.Info($"Starting execution of the cloud queue item of type `{item.Type}`. ID: `{item.TargetLockerID}`");

                    // Actions are awaited one at a time, so at most one queue item runs at once.
                    await item.Action.Invoke(item);

                    _logger.Info($"Execution of the cloud queue item of type `{item.Type}` has ended. ID: `{item.TargetLockerID}`");
                } while (!IsQueueEmpty);
            }
            catch (OperationCanceledException)
            {
                _logger.Warning("Cloud task run canceled.");
            }
            catch (Exception ex)
            {
                // Any failing action ends the whole run; items still queued get a new run when
                // this one ends.
                _logger.Error("Cloud task run failed: ", ex);
            }
            finally
            {
                _isQueueRunning = false;
                _logger.Info("The cloud queue is finalizing.");
            }
        }

        private Locker GetLocker(string path)
        {
            // Returns the first tray locker whose path matches, ignoring case, or null.
            return _trayLockerManager.Lockers.FirstOrDefault(r => StringExtensions.EqualsIgnoringCase(r.Path, path));
        }

        private QueueItem GetNextQueueItem()
        {
            // Orders a snapshot by ascending priority number, then by earliest CreatedDate.
            // Example: items with priorities 2, 1 and 1 yield the earlier of the two priority-1
            // items. Remove then deletes that item from the live queue.
            var lockerEvent = _queue.ToArray()
                      .OrderBy(x => GetItemPriority(x))
                      .ThenBy(y => y.CreatedDate)
                      .FirstOrDefault();

            _queue.Remove(lockerEvent);

            return lockerEvent;
        }

        private static int GetItemPriority(QueueItem queueItem)
        {
            // An item with priority None takes its priority from the PriorityAttribute on its
            // event type member; an explicit priority wins otherwise.
            return queueItem.Priority == ItemPriority.None
                ? (int)queueItem.Type.GetAttribute<PriorityAttribute>().Priority
                : (int)queueItem.Priority;
        }

        public Task Handle(InternetConnectionLost notification, CancellationToken cancellationToken)
        {
            // The running action is not interrupted; the run stops before the next item.
            _queueCancellationTokenSource?.Cancel();
            DropQueuedItems();
            _logger.Info("Internet connection was lost, clearing the queue.");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Empties the queue in one step; the locker of each dropped item is marked NotSynced, as an
        /// outage marks the cloud lockers, and its callback gets the failure.
        /// </summary>
        private void DropQueuedItems()
        {
            QueueItem[] dropped;
            // Snapshot and clear happen under the collection's SyncRoot, so no item is added or
            // taken between them.
            lock (_queue.SyncRoot)
            {
                dropped = _queue.ToArray();
                _queue.Clear();
            }

            // Status updates and callbacks run after the lock is released, so the lock is held
            // only for the snapshot and clear.
            foreach (var item in dropped)
            {
                if (item.Item != null)
                    _trayLockerManager.UpdateLockerSyncStatus(item.Item.LockerId, LockerStatus.NotSynced);
                item.Callback?.Invoke(Result.Fail<Locker>(Strings.NoInternetConnection));
            }
        }

        public Task Handle(StopCloudQueue notification, CancellationToken cancellationToken)
        {
            Stop();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unlike DropQueuedItems, the queue is cleared without marking lockers or invoking
        /// callbacks. Afterwards the cloud service and the connectivity timer are stopped, and any
        /// exception is only logged.
        /// </summary>
        public void Stop()
        {
            try
            {
                _queueCancellationTokenSource?.Cancel();
                _queue.Clear();
                _cloudService.Stop();
                _connectivityService.DisposeTimer();
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to Stop CloudQueueService", ex);
            }
        }
    }
}
