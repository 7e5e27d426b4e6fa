/*
 * Forwards file system change events to another process over IPC and throttles them by change
 * type. NotifyFileSystemChanged picks the semaphore for the event's change type and starts
 * OnFileSystemChanged without awaiting it, so callers return at once. The async path first asks
 * the locker retriever whether the changed path belongs to a locker. If it does, it publishes a
 * sync request through MediatR, then sends a FileSystemChangeRequest. Watcher counts take a
 * separate path with no semaphore. Dispose disposes every semaphore.
 */
using EvriLix.Data.Enums;
using EvriLix.Data.Events;
using EvriLix.Data.Lockers;
using EvriLix.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts.FileSystem;
using MediatR;
using EvriLix.Data.Tray.Events.Cloud;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Services
{
    [AppScope(Scope.AppClient, true, AppUsing.SysTray)]
    public class FileSystemNotificationService : IFileSystemNotificationService, IDisposable
    {
        /// <summary>
        /// Fallback gate with five slots, used only when a change type has no entry in the per-type
        /// dictionary.
        /// </summary>
        private readonly SemaphoreSlim _clientMessageSemaphore = new SemaphoreSlim(5, 5);
        private readonly IMelranexLogger _logger;
        private readonly IFileSystemEventIpcService _fileSystemEventIpcService;
        private readonly Dictionary<FileSystemChangeType, SemaphoreSlim> _changeTypeSemaphores;
        private readonly IMediator _mediator;
        private readonly IDestinationPathLockerRetriever _destinationPathLockerRetriever;

        public FileSystemNotificationService(IMelranexLogger logger, IFileSystemEventIpcService fileSystemEventIpcService, IMediator mediator, IDestinationPathLockerRetriever destinationPathLockerRetriever)
        {
            _destinationPathLockerRetriever = destinationPathLockerRetriever;
            _mediator = mediator;
            _logger = logger;
            _fileSystemEventIpcService = fileSystemEventIpcService;

            // Each change type gets its own five-slot gate, so a burst of one kind, such as many
            // Created events, keeps at most five broadcasts in flight without blocking Deleted or
            // Renamed ones.
            _changeTypeSemaphores = new Dictionary<FileSystemChangeType, SemaphoreSlim>
            {
                { FileSystemChangeType.Created, new SemaphoreSlim(5, 5) },
                { FileSystemChangeType.Deleted, new SemaphoreSlim(5, 5) },
                { FileSystemChangeType.Moved, new SemaphoreSlim(5, 5) },
                { FileSystemChangeType.Renamed, new SemaphoreSlim(5, 5) },
                { FileSystemChangeType.Changed, new SemaphoreSlim(5, 5) },
                { FileSystemChangeType.All, new SemaphoreSlim(5, 5) }
            };
        }

        public void NotifyFileSystemChanged(FileSystemChangeArgs fileSystemEventArgs)
        {
            // The returned task is discarded, so exceptions inside it are caught and logged there
            // rather than reaching the caller.
            OnFileSystemChanged(fileSystemEventArgs, _changeTypeSemaphores.TryGetValue(fileSystemEventArgs.ChangeType, out var semaphore) ? semaphore : _clientMessageSemaphore);
        }

        private async Task OnFileSystemChanged(FileSystemChangeArgs fileSystemEventArgs, SemaphoreSlim semaphore)
        {
            await semaphore.WaitAsync();
            try
            {
                // A null locker means the path is outside any locker, so only the IPC broadcast
                // follows.
                Locker lockerChanged = _destinationPathLockerRetriever.GetLocker(fileSystemEventArgs.FullPath);

                if (lockerChanged != null)
                {
                    await _mediator.Publish(new LockerSyncRequired(lockerChanged.LockerId));
                }
                
                var fileSystemChangeRequest = new FileSystemChangeRequest()
                {
                    ChangeType = fileSystemEventArgs.ChangeType,
                    FullPath = fileSystemEventArgs.FullPath,
                    OldFullPath = fileSystemEventArgs.OldFullPath
                };

                await _fileSystemEventIpcService.NotifyFileSystemChanged(fileSystemChangeRequest);
            }
            catch (Exception ex)
            {
                // Errors from the locker lookup, the publish or the IPC call all end here, so one
                // failing event does not affect others.
                _logger.Error("Exception thrown during file system change broadcast", ex);
            }
            finally
            {
                // Releasing in finally keeps the slot count intact whatever the outcome.
                semaphore.Release();
            }
        }

        public void NotifyWatcherEventFired(WatcherEventArgs watcherEventArgs)
        {
            OnNotifyWatcherEventFired(watcherEventArgs);
        }

        private async Task OnNotifyWatcherEventFired(WatcherEventArgs watcherEventArgs)
        {
            try
            {
                await _fileSystemEventIpcService.NotifyWatcherEventFired(watcherEventArgs.WatcherEventCounts);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception thrown during file watcher event broadcast", ex);
            }
        }

        public void Dispose()
        {
            _clientMessageSemaphore.Dispose();
            foreach (var kvp in _changeTypeSemaphores)
            {
                kvp.Value.Dispose();
            }

            _changeTypeSemaphores.Clear();
        }
    }
}
