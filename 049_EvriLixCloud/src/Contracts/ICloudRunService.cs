using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Cloud.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.Contracts
{
    /// <summary>
    /// Runs talleto event; the overloads add a result callback and an explicit file set.
    /// </summary>
    public interface ICloudRunService
    {
        Task Run(EventEnum type, Locker locker);
        /// <summary>
        /// The callback receives the outcome as a Result carrying the locker.
        /// </summary>
        Task Run(EventEnum type, Locker locker, Action<Result<Locker>> callback);
        /// <summary>
        /// Files narrow the event to those entries instead of the whole locker.
        /// </summary>
        Task Run(EventEnum type,
            Locker         locker,
            Action<Result<Locker>> callback,
            IEnumerable<SimplifiedNLCloudFile> files);
    }
}
