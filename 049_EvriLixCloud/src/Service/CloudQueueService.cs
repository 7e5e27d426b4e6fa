/*
 * Queues cloud sync jobs and runs them one at a time in a background loop. Each add method wraps a
 * call to the cloud run service in a queue item, stores it under a lock and starts the runner if
 * none is active. The runner repeatedly takes the item with the lowest priority value, oldest
 * first, removes it and awaits it until the queue is empty or its run is cancelled. Locker jobs
 * mark the locker Pending when queued, and an offline start or a lost connection discards pending
 * items. Run start and end are published through the mediator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Cloud.Attributes;
using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.Enum;
using EvriLix.Cloud.Messages;
using EvriLix.Cloud.Models;
using EvriLix.Cloud.NLSync.Interfaces;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.Cloud;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.Events;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using ITaskManager = EvriLix.Core.Functional.ITaskManager;

namespace EvriLix.Cloud.Service
{
    public class CloudQueueService : ICloudQueueService, ICloudQueueRunner, INotificationHandler<InternetConnectionLost>
    {
        /// <summary>
        /// Static, so only one runner works at a time across all instances. A second RunQueue
        /// scheduled while one is active waits here, then runs whatever is left or returns on an
        /// empty queue.
        /// </summary>
        private static readonly SemaphoreSlim _queueSemaphore = new(1, 1);
        /// <summary>
        /// Also static; it is held only around the list add itself.
        /// </summary>
        private static readonly SemaphoreSlim _addEventInProgress = new(1, 1);

        private readonly Logging.Interfaces.IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();
        private readonly SynchronizedCollection<QueueItem> _queue = new();
        private readonly INLSyncClientManager _nLSyncClientManager;
        private readonly ICloudRunService _cloudRunService;
        private readonly Data.Lockers.ITrayLockerManager _trayLockerManager;
        private readonly IConnectivityService _connectivityService;
        private readonly IMediator _mediator;
        private readonly ICloudService _cloudService;
        private readonly ITaskManager _taskManager;


        /// <summary>
        /// Created for each run and set back to null when that run ends. While a cancelled token is
        /// left here, AddEvent does not start a runner.
        /// </summary>
        private CancellationTokenSource _queueCancellationToken;
        /// <summary>
        /// Set only once the connection check passes, so adds made during that check can still
        /// schedule a runner, which the semaphore holds back.
        /// </summary>
        private bool _isQueueRunning;

        public bool IsQueueEmpty => _queue.Count == 0;

        public bool IsQueueRunning => _isQueueRunning;

        public CloudQueueService(INLSyncClientManager nLSyncClientManager, Data.Lockers.ITrayLockerManager trayLockerManager, IConnectivityService connectivityService,
            ICloudRunService cloudRunService, IMediator mediator, ICloudService cloudService, ITaskManager taskManager)
        {
            _nLSyncClientManager = nLSyncClientManager;
            _trayLockerManager = trayLockerManager;
            _connectivityService = connectivityService;
            _cloudRunService = cloudRunService;
            _mediator = mediator;
            _cloudService = cloudService;
            _taskManager = taskManager;
        }

        #region AddEvent

        /// <summary>
        /// Skips when any pending item has the same type, whatever its locker. The item currently
        /// running was already removed from the queue, so it does not count.
        /// </summary>
        public async Task AddUniqueEvent(EventEnum type)
        {
            if (_queue.Any(x => x.Type == type))
                return;

            await AddGeneralEvent(type);
        }

        public async Task AddUniqueEventWithCallback(EventEnum type, Action<Result> callback)
        {
            if (_queue.Any(x => x.Type == type))
                return;

            await AddGeneralEventWithCallback(type, callback);
        }

        /// <summary>
        /// This job is not tied to a locker, so Item stays null and the offline path in RunQueue
        /// changes no locker status for it.
        /// </summary>
        public async Task AddGeneralEvent(EventEnum type)
        {
            await AddEvent(new QueueItem
            {
                Item = null,
                Action = () => _cloudRunService.Run(type),
                Type = type,
                CreatedDate = DateTime.Now
            });
        }

        public async Task AddGeneralEventWithCallback(EventEnum type, Action<Result> callback)
        {
            await AddEvent(new QueueItem
            {
                Item = null,
                Action = () => _cloudRunService.Run(type, callback: callback),
                Type = type,
                CreatedDate = DateTime.Now
            });
        }

        public async Task AddEventWithLocker(EventEnum type, Locker locker)
        {
            await AddEvent(type, locker, null);
        }

        public async Task AddEventWithFiles(EventEnum type, Locker locker, IEnumerable<SimplifiedNLCloudFile> files)
        {
            await AddEvent(type, locker, null, files);
        }

        public async Task AddEventWithCallback(EventEnum type, Locker locker, Action<Result<Locker>> callback)
        {
            await AddEvent(type, locker, callback);
        }

        /// <summary>
        /// Shared path for the three locker overloads; callback and files pass through to the run
        /// unchanged. Any exception, including one from a null locker, is logged and the job is not
        /// queued.
        /// </summary>
        private async Task AddEvent(EventEnum type, Locker locker, Action<Result<Locker>> callback = null, IEnumerable<SimplifiedNLCloudFile> files = null)
        {
            try
            {
                // Prefers the tracked locker with the same path, compared ignoring case, so the
                // status change and the queue item use the tray manager's instance. Falls back to
                // the given locker when none matches.
                var lkr = GetLocker(locker.Path) ?? locker;

                // Encrypted lockers keep their status; all others show Pending until the job runs.
                if (lkr.SyncStatus != LockerStatus.Encrypted)
                    _trayLockerManager.UpdateLockerSyncStatus(lkr, LockerStatus.Pending);

                await AddEvent(new QueueItem
                {
                    Item = lkr,
                    Action = () => _cloudRunService.Run(type, locker, callback, files),
                    Type = type,
                    CreatedDate = DateTime.Now
                });
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to Add event of type {type} to queue", e);
            }
        }

        private async Task AddEvent(QueueItem item)
        {
            try
            {
                await _addEventInProgress.WaitAsync();

                _queue.Add(item);
            }
            catch (Exception e)
            {
                _logger.Error("Failed adding event", e);
            }
            finally
            {
                _addEventInProgress.Release();

                // Starts a runner only when none is marked running and no cancellation is pending;
                // the token is cleared when a run ends, so adds after that run start a new one.
                if (!IsQueueRunning)
                    if (_queueCancellationToken == null || !_queueCancellationToken.IsCancellationRequested)
                        _taskManager.RunInBackground(RunQueue);
            }
        }
        #endregion

        /// <summary>
        /// Main Queue Task loop
        /// </summary>
        private async Task RunQueue()
        {
            // Returns before taking the semaphore, so the items stay queued until a later runner
            // picks them up.
            if (!_nLSyncClientManager.IsInitialized())
            {
                _logger.Warning("Wanted to Run queue without initializing _nLSyncClientManager");
                return;
            }

            await _queueSemaphore.WaitAsync();
            try
            {
                // Another runner may have drained the queue while this one waited on the
                // semaphore.
                if (IsQueueEmpty)
                {
                    return;
                }

                _queueCancellationToken = new CancellationTokenSource();

                // Offline at start drops every queued job instead of keeping them for later; their
                // lockers leave Pending for NotSynced, as an outage marks the cloud lockers.
                if (!await _connectivityService.CheckConnection(true))
                {
                    foreach (var item in _queue.ToArray())
                        if (item.Item != null)
                            _trayLockerManager.UpdateLockerSyncStatus(item.Item.LockerId, LockerStatus.NotSynced);
                    _queue.Clear();
                    return;
                }

                _isQueueRunning = true;
                // Tells listeners that syncing has started; the finally block publishes the
                // matching false.
                await _mediator.Publish(new UpdateAggregatedSyncStatus(IsQueueRunning));

                while (!IsQueueEmpty && !_queueCancellationToken.IsCancellationRequested)
                {
                    // Works on a snapshot because adds may change the list meanwhile. Lower
                    // Priority values run first and ties go to the earlier CreatedDate. For
                    // example, with an item of priority 2 queued at 10:00 and one of priority 1
                    // queued at 10:05, the 10:05 item runs first.
                    var nextTask = _queue.ToArray()
                        .OrderBy(x => x.Type.GetAttribute<PriorityAttribute>().Priority)
                        .ThenBy(y => y.CreatedDate)
                        .FirstOrDefault();

                    // Removed before running, so a failing action is not retried; the exception
                    // ends the whole run and the remaining items get a new run.
                    _queue.Remove(nextTask);
                    // Cancellation is checked only between items, so a cancel during this await
                    // lets the current job finish.
                    await nextTask.Action();
                }
            }
            catch (Exception e)
            {
                _logger.Error($"Cloud task run failed: ", e);
            }
            finally
            {
                // Runs on every exit after the semaphore was taken, including the empty and
                // offline returns. Both notifications are therefore published even when no job
                // ran.
                _isQueueRunning = false;
                await _mediator.Publish(new UpdateAggregatedSyncStatus(IsQueueRunning));
                await _mediator.Publish(new SyncQueueCompleted());
                _queueCancellationToken?.Dispose();
                _queueCancellationToken = null;
                _queueSemaphore.Release();
            }

            // Items added while this run was ending were not started by their add.
            if (!IsQueueEmpty)
                _taskManager.RunInBackground(RunQueue);
        }

        /// <summary>
        /// Null when no tracked locker has a path equal to the given one, ignoring case.
        /// </summary>
        private Locker GetLocker(string path) =>
            _trayLockerManager.Lockers.FirstOrDefault(r => r.Path.EqualsIgnoringCase(path));

        /// <summary>
        /// Removes all tasks from queue list.
        /// Cancels all tasks.
        /// </summary>
        public Task Handle(InternetConnectionLost notification, CancellationToken cancellationToken)
        {
            // Ends the running loop after its current job, and while the token stays cancelled,
            // adds do not start a runner. Unlike the offline path in RunQueue, this leaves the
            // discarded items' lockers in their current status.
            _queueCancellationToken?.Cancel();
            _queue.Clear();
            return Task.CompletedTask;
        }

        public void Stop()
        {
            try
            {
                // Disposes the token without cancelling it, then drops the pending items and stops
                // the cloud service and the connectivity timer. Any failure is logged rather than
                // thrown.
                _queueCancellationToken?.Dispose();
                _queue.Clear();
                _cloudService.Stop();
                _connectivityService.DisposeTimer();
            }
            catch (Exception e)
            {
                _logger.Error("Failed to Stop CloudQueueService", e);
            }
        }
    }
}
