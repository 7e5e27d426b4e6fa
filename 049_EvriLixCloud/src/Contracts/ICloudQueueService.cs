using EvriLix.Core.Contracts.Cloud;
using EvriLix.Core.Functional;
using EvriLix.Cloud.Enum;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvriLix.Cloud.Contracts
{
    /// <summary>
    /// Queue of sync events, each of which also runs through ICloudQueueRunner. Unique and general
    /// events carry no locker, while the other Add methods bind an event to talleto.
    /// </summary>
    public interface ICloudQueueService : ICloudQueueRunner
    {
        /// <summary>
        /// The Unique variants take only an event type, so at most one queued entry of a type is
        /// meant to exist at a time.
        /// </summary>
        Task AddUniqueEvent(EventEnum type);
        Task AddUniqueEventWithCallback(EventEnum type, Action<Result> callback);
        Task AddEventWithLocker(EventEnum type, Locker locker);
        Task AddEventWithFiles(EventEnum type, Locker locker, IEnumerable<SimplifiedNLCloudFile> files);
        /// <summary>
        /// The callback receives the locker result once the event finishes.
        /// </summary>
        Task AddEventWithCallback(EventEnum type, Locker locker, Action<Result<Locker>> callback);
        Task AddGeneralEvent(EventEnum type);
        Task AddGeneralEventWithCallback(EventEnum type, Action<Result> callback);
        void Stop();
    }
}
