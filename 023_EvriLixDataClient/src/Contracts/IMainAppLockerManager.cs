/*
 * Extends ILockerManager with change events and asynchronous update calls. These calls take
 * LockerWithErrors values for a batch or a single locker, and there is also a path-change notice.
 */
namespace EvriLix.Data.Client.Contracts
{
    using System;
    using System.Threading.Tasks;

    using EvriLix.Data.Lockers;
    using EvriLix.Data.Lockers.Events;
    using EvriLix.Data.Models;

    public interface IMainAppLockerManager : ILockerManager
    {
        /// <summary>
        /// LockersUpdated uses plain EventArgs, while the per-locker events carry a Locker.
        /// </summary>
        event EventHandler LockersUpdated;

        event EventHandler<Locker> LockerAdded;

        event EventHandler<Locker> LockerUpdated;

        event EventHandler<Locker> LockerRemoved;

        event EventHandler<LockerPathChangedEventArgs> LockerPathChanged;

        Task UpdateLockers(LockerWithErrors[] lockers);

        Task AddLocker(LockerWithErrors locker);

        Task UpdateLocker(LockerWithErrors locker);

        Task NotifyLockerPathChanged(Guid lockerId, string oldPath, string newPath);
    }
}
