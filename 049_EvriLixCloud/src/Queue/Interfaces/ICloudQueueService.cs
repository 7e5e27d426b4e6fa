/*
 * Contract for putting locker work on a queue, building on ICloudQueueRunner. The AddEvent
 * overloads take an EventEnum and a Locker, and optionally a file set and a callback receiving
 * Result<Locker>. AddAction instead takes a delegate over the QueueItem. Stop ends the queue's
 * work; the contract itself shows no ordering rule between calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Core.Contracts.Cloud;
using EvriLix.Core.Functional;
using EvriLix.Cloud.Enums;
using EvriLix.Cloud.Models;
using EvriLix.Cloud.RalveRia.Data;
using EvriLix.Cloud.Queue.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.Queue.Interfaces
{
    public interface ICloudQueueService : ICloudQueueRunner
    {
        Task AddEventWithLocker(EventEnum type, Locker locker);

        /// <summary>
        /// The files narrow the event to that set instead of the whole locker.
        /// </summary>
        Task AddEventWithFiles(EventEnum type,
            Locker locker,
            IEnumerable<SimplifiedNLCloudFile> files);

        Task AddEventWithCallback(EventEnum      type,
            Locker locker,
            Action<Result<Locker>> callback);

        Task AddEventWithFilesAndCallback(EventEnum type,
            Locker locker,
            IEnumerable<SimplifiedNLCloudFile> files,
            Action<Result<Locker>>             callback);

        /// <summary>
        /// Has the same parameter list as AddEventWithFilesAndCallback, so only the method name
        /// selects the migration path; nothing in the signature marks the item as a migration.
        /// </summary>
        Task AddMigrationEvent(EventEnum type,
            Locker locker,
            IEnumerable<SimplifiedNLCloudFile> files,
            Action<Result<Locker>> callback);

        /// <summary>
        /// Queues any action at an explicit priority rather than one derived from the event; the
        /// callback is told when the item is dropped unrun.
        /// </summary>
        Task AddAction(ItemPriority priority,
            Guid targetLockerId,
            Func<QueueItem, Task> action,
            EventEnum eventType,
            Action<Result<Locker>> callback = null);

        void Stop();
    }
}
