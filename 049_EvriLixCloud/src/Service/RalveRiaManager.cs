/*
 * Runs locker cloud work in response to MediatR notifications. Most handlers look the locker up
 * through the tray locker manager, mark it busy, and place a closure on the cloud queue with a
 * priority, the locker id and an event kind. The queued closures call the matching command handler
 * and, for content changes, publish CloudQuotaUpdateRequired. This class handles that notification
 * too: it fetches the quota, pushes it over gRPC and into the analytics context, then publishes
 * UserQuotaFetched. After a checksum fix it publishes LockerSyncRequired, so that work flows back
 * into the sync handler.
 */
using Autofac;
using MediatR;
using EvriLix.Cloud.Queue.Commands.Abstract;
using EvriLix.Cloud.Queue.Enums;
using EvriLix.Cloud.Queue.Interfaces;
using EvriLix.Core.Migration;
using EvriLix.Data.Contracts;
using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.Events.Cloud;
using EvriLix.Data.Tray.Events.Lockers;
using EvriLix.Logging.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Analytics.Interfaces.MooseContext.Application.CurrentState;
using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.Enums;
using EvriLix.Cloud.EventArguments;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts;
using EvriLix.Core.Enums;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Messages;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Models.Cloud;
using EvriLix.Logging.Enums;

namespace EvriLix.Cloud.Service
{
    /// <summary>
    /// MediatR picks the Handle overload from the notification's type, so each interface listed
    /// here maps to exactly one method below; notifications published from queued closures reach
    /// the matching handlers the same way.
    /// </summary>
    public class RalveRiaManager : INLCoreManager,
        INotificationHandler<LockerSyncRequired>,
        INotificationHandler<LockerItemUpdated>,
        INotificationHandler<ReadOnlyLockerRevertRequired>,
        INotificationHandler<FileOnloadRequired>,
        INotificationHandler<FileOffloadRequired>,
        INotificationHandler<LockerCloudRenameRequired>,
        INotificationHandler<LockerDeleteRequired>,
        INotificationHandler<CloudQuotaUpdateRequired>,
        INotificationHandler<LockerChecksumFixRequired>,
        INotificationHandler<QueueSyncLockerWithCallback>
    {
        /// <summary>
        /// Every handler except the quota one passes its work to this queue instead of running it
        /// inline, so the command handlers run when the queue runs the item, not during the
        /// notification.
        /// </summary>
        private readonly ICloudQueueService _cloudQueueService;
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly ILockerMigrationService _lockerMigrationService;
        private readonly IMediator _mediator;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;
        private readonly ILockerSyncCommandHandler _lockerSyncCommandHandler;
        private readonly IOnloadFilesCommandHandler _onloadFilesCommandHandler;
        private readonly IOffloadFilesCommandHandler _offloadFilesCommandHandler;
        private readonly IMelranexLogger _logger;
        private readonly ILockerCloudRenameCommandHandler _lockerCloudRenameCommandHandler;
        private readonly IMessageGrpcService _messageGrpcService;
        private readonly ILockerDeleteCommandHandler _lockerDeleteCommandHandler;
        private readonly INLCoreQuotaService _ralveRiaQuotaService;
        private readonly IQuotaGrpcService _quotaGrpcService;
        private readonly IMooseAppCurrentStateContextSetter _mooseAppCurrentStateContextSetter;
        private readonly IFixLockerChecksumHandler _fixLockerChecksumHandler;

        public RalveRiaManager(ICloudQueueService cloudQueueService,
            ITrayLockerManager trayLockerManager,
            ILockerMigrationService lockerMigrationService,
            IMediator mediator,
            IMelranexLogger logger,
            INLCoreErrorReporter ralveRiaErrorReporter,
            ILockerSyncCommandHandler lockerSyncCommandHandler,
            IOnloadFilesCommandHandler onloadFilesCommandHandler,
            IOffloadFilesCommandHandler offloadFilesCommandHandler,
            ILockerCloudRenameCommandHandler lockerCloudRenameCommandHandler,
            IMessageGrpcService messageGrpcService,
            ILockerDeleteCommandHandler lockerDeleteCommandHandler,
            INLCoreQuotaService ralveRiaQuotaService,
            IQuotaGrpcService quotaGrpcService,
            IMooseAppCurrentStateContextSetter mooseAppCurrentStateContextSetter,
            IFixLockerChecksumHandler fixLockerChecksumHandler)
        {
            _fixLockerChecksumHandler = fixLockerChecksumHandler;
            _mooseAppCurrentStateContextSetter = mooseAppCurrentStateContextSetter;
            _quotaGrpcService = quotaGrpcService;
            _ralveRiaQuotaService = ralveRiaQuotaService;
            _messageGrpcService = messageGrpcService;
            _cloudQueueService = cloudQueueService;
            _trayLockerManager = trayLockerManager;
            _lockerMigrationService = lockerMigrationService;
            _mediator = mediator;
            _logger = logger;
            _ralveRiaErrorReporter = ralveRiaErrorReporter;
            _lockerSyncCommandHandler = lockerSyncCommandHandler;
            _onloadFilesCommandHandler = onloadFilesCommandHandler;
            _offloadFilesCommandHandler = offloadFilesCommandHandler;
            _lockerCloudRenameCommandHandler = lockerCloudRenameCommandHandler;
            _lockerDeleteCommandHandler = lockerDeleteCommandHandler;
        }

        /// <summary>
        /// A locker id the tray manager does not know is ignored without a log. Syncing is set when
        /// the notification arrives, not when the queued item starts.
        /// </summary>
        public async Task Handle(LockerSyncRequired notification, CancellationToken cancellationToken)
        {
            try
            {
                var locker = _trayLockerManager.FindLocker(notification.LockerId);

                if (locker == null)
                {
                    return;
                }

                _trayLockerManager.UpdateLockerSyncStatus(locker, LockerStatus.Syncing);

                // WithOffload only changes the event kind given to the queue (SyncWithOffload or
                // Sync); the closure runs the same SyncLockerContents call in both cases.
                await _cloudQueueService.AddAction(
                    ItemPriority.Low,
                    notification.LockerId,
                    async (queueItem) =>
                    {
                        // The callback gets the sync result only after the quota refresh has been
                        // published. CancellationToken.None means the handler's token cannot
                        // cancel that publish.
                        var syncResult = await _lockerSyncCommandHandler.SyncLockerContents(notification.LockerId);

                        await _mediator.Publish(new CloudQuotaUpdateRequired(), CancellationToken.None);

                        if (notification.Callback != null)
                        {
                            notification.Callback(syncResult);
                        }
                    },
                    notification.WithOffload ? EventEnum.SyncWithOffload : EventEnum.Sync,
                    // Dropped unrun (offline), the sync is reported failed.
                    notification.Callback == null ? null : dropped => notification.Callback(new RalveRiaSyncResult
                        { Success = false, Error = new RalveRiaError { Details = dropped.Error } })
                );
            }
            catch (Exception exception)
            {
                _logger.Error("Unable to handle LockerSyncRequired message", exception);
                _ralveRiaErrorReporter.ReportError(exception);
            }
        }

        /// <summary>
        /// The locker's sync is queued as LockerSyncRequired's; the callback gets the locker, or the
        /// sync's error.
        /// </summary>
        public Task Handle(QueueSyncLockerWithCallback notification, CancellationToken cancellationToken)
        {
            // The Locker returned on success is the one carried by the notification, not one read
            // again after the sync. On failure, the error text is null when the sync result has no
            // Error. Because a callback is always attached, a dropped queue item also reaches this
            // callback as a failure.
            return Handle(new LockerSyncRequired(notification.Locker.LockerId, syncResult => notification.Callback(syncResult.Success
                ? Result.Ok(notification.Locker)
                : Result.Fail<Locker>(syncResult.Error?.Details))), cancellationToken);
        }

        /// <summary>
        /// Works like LockerSyncRequired, but has no callback, always uses the plain Sync event,
        /// and is skipped while a locker migration runs.
        /// </summary>
        public async Task Handle(LockerItemUpdated notification, CancellationToken cancellationToken)
        {
            try
            {
                var locker = _trayLockerManager.FindLocker(notification.LockerId);

                // If a migration is running, the method returns before the status changes, so an
                // item edit during migration leaves the status alone and queues nothing from here.
                if (locker == null || _lockerMigrationService.IsMigrationRunning())
                {
                    return;
                }

                _trayLockerManager.UpdateLockerSyncStatus(locker, LockerStatus.Syncing);

                await _cloudQueueService.AddAction(
                    ItemPriority.Low,
                    notification.LockerId,
                    async (queueItem) =>
                    {
                        await _lockerSyncCommandHandler.SyncLockerContents(notification.LockerId);

                        await _mediator.Publish(new CloudQuotaUpdateRequired(), CancellationToken.None);
                    },
                    EventEnum.Sync
                );
            }
            catch (Exception exception)
            {
                _logger.Error("Unable to handle LockerItemUpdated message", exception);
                _ralveRiaErrorReporter.ReportError(exception);
            }
        }

        /// <summary>
        /// The notification's file list goes straight to RevertReadOnlyLockerContents. The item is
        /// queued under RevertReadOnly and is followed by a quota refresh like a sync.
        /// </summary>
        public async Task Handle(ReadOnlyLockerRevertRequired notification, CancellationToken cancellationToken)
        {
            try
            {
                var locker = _trayLockerManager.FindLocker(notification.LockerId);

                if (locker == null)
                {
                    return;
                }

                _trayLockerManager.UpdateLockerSyncStatus(locker, LockerStatus.Syncing);

                await _cloudQueueService.AddAction(
                    ItemPriority.Low,
                    notification.LockerId,
                    async (queueItem) =>
                    {
                        await _lockerSyncCommandHandler.RevertReadOnlyLockerContents(notification.LockerId, notification.Files);

                        await _mediator.Publish(new CloudQuotaUpdateRequired(), CancellationToken.None);
                    },
                    EventEnum.RevertReadOnly
                );
            }
            catch (Exception exception)
            {
                _logger.Error("Unable to handle ReadOnlyLockerRevertRequired message", exception);
                _ralveRiaErrorReporter.ReportError(exception);
            }
        }

        /// <summary>
        /// The callback receives the onload result after the quota publish. No drop callback is
        /// passed to the queue, so a dropped item does not reach this callback from here.
        /// </summary>
        public async Task Handle(FileOnloadRequired notification, CancellationToken cancellationToken)
        {
            try
            {
                var locker = _trayLockerManager.FindLocker(notification.LockerId);

                if (locker == null)
                {
                    return;
                }

                _trayLockerManager.UpdateLockerSyncStatus(locker, LockerStatus.Syncing);

                await _cloudQueueService.AddAction(ItemPriority.Low, notification.LockerId, async (queueItem) =>
                {
                    var syncResult = await _onloadFilesCommandHandler.OnloadFiles(notification.LockerId, notification.Files);

                    await _mediator.Publish(new CloudQuotaUpdateRequired(), CancellationToken.None);

                    if (notification.Callback != null)
                    {
                        notification.Callback(syncResult);
                    }
                }, EventEnum.Onload);
            }
            catch (Exception exception)
            {
                _logger.Error("Unable to handle FileOnloadRequired message", exception);

                _ralveRiaErrorReporter.ReportError(exception);
            }
        }

        /// <summary>
        /// The result of OffloadFiles is discarded and there is no callback; only the quota refresh
        /// follows the offload.
        /// </summary>
        public async Task Handle(FileOffloadRequired notification, CancellationToken cancellationToken)
        {
            try
            {
                var locker = _trayLockerManager.FindLocker(notification.LockerId);

                if (locker == null)
                {
                    return;
                }

                _trayLockerManager.UpdateLockerSyncStatus(locker, LockerStatus.Syncing);

                await _cloudQueueService.AddAction(ItemPriority.Low, notification.LockerId, async (queueItem) =>
                {
                    await _offloadFilesCommandHandler.OffloadFiles(notification.LockerId, notification.Files);

                    await _mediator.Publish(new CloudQuotaUpdateRequired(), CancellationToken.None);
                }, EventEnum.Offload);
            }
            catch (Exception exception)
            {
                _logger.Error("Unable to handle FileOffloadRequired message", exception);
                _ralveRiaErrorReporter.ReportError(exception);
            }
        }

        /// <summary>
        /// Rename is queued at High priority and the locker's status is left unchanged. There is no
        /// try/catch, so a failure in the lookup or in AddAction reaches the publisher. A failed
        /// rename shows a localized error, and no quota refresh is published.
        /// </summary>
        public async Task Handle(LockerCloudRenameRequired notification, CancellationToken cancellationToken)
        {
            if (_trayLockerManager.FindLocker(notification.LockerId) == null)
            {
                return;
            }

            await _cloudQueueService.AddAction(
                ItemPriority.High,
                notification.LockerId,
                async (queueItem) =>
                {
                    var result = await _lockerCloudRenameCommandHandler.RenameCloudLocker(notification.LockerId, notification.NewName);

                    if (!result.Success)
                    {
                        _messageGrpcService.ShowErrorMessage(Strings.LockerRenamedFailed);
                    }
                },
                EventEnum.Rename
            );
        }

        /// <summary>
        /// The Locker found now is captured by the closure and passed to DeleteLocker, so the
        /// queued work uses this object rather than looking the id up again. The callback is also
        /// given to the queue for the case where the item is dropped unrun.
        /// </summary>
        public async Task Handle(LockerDeleteRequired notification, CancellationToken cancellationToken)
        {
            var locker = _trayLockerManager.FindLocker(notification.LockerId);

            if (locker == null)
            {
                return;
            }

            await _cloudQueueService.AddAction(
                ItemPriority.High,
                notification.LockerId,
                async (queueItem) =>
                {
                    var result = await _lockerDeleteCommandHandler.DeleteLocker(locker);
                    // The finished message goes out before the result is checked, so it is sent
                    // for failed deletes too. Quota is refreshed only on success, and the callback
                    // runs in both cases.
                    await _messageGrpcService.SendLockerDeleteFinishedMessage();

                    if (!result.Success)
                    {
                        _messageGrpcService.ShowErrorMessage(Strings.DeleteLockerFailedTryAgain);
                    }
                    else
                    {
                        await _mediator.Publish(new CloudQuotaUpdateRequired(), CancellationToken.None);
                    }

                    notification.Callback?.Invoke(result);
                },
                EventEnum.Delete,
                notification.Callback
            );
        }

        /// <summary>
        /// A failed quota fetch returns quietly with no log. On success, the quota goes to gRPC
        /// first, then into the analytics context, and only then is UserQuotaFetched published.
        /// </summary>
        public async Task Handle(CloudQuotaUpdateRequired notification, CancellationToken cancellationToken)
        {
            try
            {
                var quotaResult = await _ralveRiaQuotaService.GetUserQuota();

                if (!quotaResult.Success)
                {
                    return;
                }

                await _quotaGrpcService.SendUserMetadata(quotaResult.Quota);
                _mooseAppCurrentStateContextSetter.SetQuotaContext(quotaResult.Quota);

                await _mediator.Publish(new UserQuotaFetched()
                {
                    Quota = quotaResult.Quota,
                }, CancellationToken.None);
            }
            catch (Exception exception)
            {
                _logger.Error("Failed to get user quota", exception);

                _ralveRiaErrorReporter.ReportError(exception);
            }
        }

        /// <summary>
        /// The sync is published whether or not the fix succeeded. Through the LockerSyncRequired
        /// handler, the status moves from FixingChecksum to Syncing and a low-priority sync is
        /// queued.
        /// </summary>
        public async Task Handle(LockerChecksumFixRequired notification, CancellationToken cancellationToken)
        {
            try
            {
                // Unlike the other handlers, this does not check that the vault exists before
                // setting the FixingChecksum status and queueing.
                _trayLockerManager.UpdateLockerSyncStatus(notification.LockerId, LockerStatus.FixingChecksum);

                await _cloudQueueService.AddAction(
                    ItemPriority.Low,
                    notification.LockerId,
                    async queueItem =>
                    {
                        var result = await _fixLockerChecksumHandler.FixLockerChecksum(notification.LockerId);

                        // The fix outcome goes to the client as result.Success together with the
                        // locker id.
                        await _messageGrpcService.SendLockerFixFinishedMessage(notification.LockerId, result.Success);

                        await _mediator.Publish(
                            new LockerSyncRequired(notification.LockerId), CancellationToken.None);
                    },
                    EventEnum.FixChecksum);
            }
            catch (Exception exception)
            {
                _logger.Error($"Failed to fix locker checksum, locker id: {notification.LockerId}", exception);
                _ralveRiaErrorReporter.ReportError(exception);
            }
        }
    }
}
