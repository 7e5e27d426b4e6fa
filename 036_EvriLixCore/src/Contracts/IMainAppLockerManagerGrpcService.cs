using System;
using System.Threading.Tasks;
using EvriLix.Data.Models;

namespace EvriLix.Core.Contracts {
    /// <summary>
    /// Keeps the main app's locker list current.
    /// </summary>
    public interface IMainAppLockerManagerGrpcService {
        /// <summary>
        /// Updates a list of lockers
        /// </summary>
        Task UpdateLockers(LockerWithErrors[] lockers);

        /// <summary>
        /// Adds new locker
        /// </summary>
        Task AddLocker(LockerWithErrors locker);

        /// <summary>
        /// Updates locker
        /// </summary>
        Task UpdateLocker(LockerWithErrors locker);

        /// <summary>
        /// Removes locker
        /// </summary>
        Task RemoveLocker(Guid lockerId);

        /// <summary>
        /// Called when locker path has been changed to notify explorer
        /// </summary>
        Task NotifyLockerPathChanged(Guid lockerId, string oldPath, string newPath);
    }
}
