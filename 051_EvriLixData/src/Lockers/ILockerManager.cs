/*
 * Declares how lockers are looked up, renamed, refreshed, removed and given a sync status. Most
 * operations are overloaded to take a Locker, a Guid id or a path, so callers can use whichever
 * handle they hold. Only refreshing and renaming are asynchronous.
 */
using EvriLix.Data.Enums;
using System;
using System.Threading.Tasks;

namespace EvriLix.Data.Lockers
{
    public interface ILockerManager
    {
        Locker[] Lockers { get; }
        Locker FindLocker( string lockerPath );
        Locker FindLocker( Guid lockerId );

        void UpdateLockerSyncStatus( Locker    locker,   LockerStatus status );
        void UpdateLockerSyncStatus( Guid      lockerId, LockerStatus status );
        /// <summary>
        /// These overloads add a progress value to the status, and its range is left to
        /// implementers.
        /// </summary>
        void UpdateLockerSyncStatus( Locker    locker,   LockerStatus status, double progress );
        void UpdateLockerSyncStatus( Guid      lockerId, LockerStatus status, double progress );

        Task RefreshLockers();
        Task RenameLocker( Guid    lockerId, string newName );
        Task RenameLocker( Locker  locker,   string newName );
        
        void RemoveLocker( string    path );
        void RemoveLocker( Locker    locker );
        void RemoveLocker( Guid      lockerId );
        
        void NotifyLockersUpdated();
    }
}
