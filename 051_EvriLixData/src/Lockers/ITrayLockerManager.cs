/*
 * Extends the base locker contract with adding, updating, bulk updating and clearing lockers, plus
 * reporting a locker's accessibility and share state. The add and remove overloads take an extra
 * ignoreChangeEvent flag.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Models.Vault;

namespace EvriLix.Data.Lockers
{
    public interface ITrayLockerManager : ILockerManager
    {
        void AddLocker( Locker locker );
        void AddLocker( Locker locker, bool ignoreChangeEvent );
        
        void UpdateLocker( string    path, Locker locker );
        void UpdateLocker( Guid      lockerId, Locker locker );
        void UpdateLocker( Locker    locker );
        
        void UpdateLockerAccessibility( Guid lockerId, bool isNotAccessible );
        void UpdateLockerShareStatus( Guid lockerId, VaultSharableItem item );
        /// <summary>
        /// These overloads report a CloudError with the status, in place of the base contract's
        /// progress value.
        /// </summary>
        void UpdateLockerSyncStatus( Locker   locker,   LockerStatus status, CloudError cloudError );
        void UpdateLockerSyncStatus( Guid     lockerId, LockerStatus status, CloudError cloudError );

        void UpdateLockers( Locker[] updatedLockers );
        /// <summary>
        /// A bulk update accepts either plain lockers or LockerWithErrors entries.
        /// </summary>
        void UpdateLockers( LockerWithErrors[] updatedLockers );

        void RemoveLocker( string    path, bool ignoreChangeEvent );
        void RemoveLocker( Locker    locker, bool ignoreChangeEvent );
        void RemoveLocker( Guid      lockerId, bool ignoreChangeEvent  );

        void ClearLockersList();
        /// <summary>
        /// This is the only asynchronous member added here, and every other member returns void.
        /// </summary>
        Task MoveLocker(Locker locker, string newPath);
    }
}
