using EvriLix.Data.Lockers;

namespace EvriLix.Data.Models
{
    /// <summary>
    /// A copy of a locker that carries its sync state, the files that failed to sync and the error,
    /// along with its identity, as the tray hands lockers to the main application.
    /// </summary>
    public class LockerWithErrors : Locker
    {
        public LockerWithErrors(Locker locker)
            : base(locker.LockerId, locker.MappingId, locker.Type, locker.Path, locker.LastAccessed, locker.UserId, locker.CloudCryptoVersion,
                locker.UnitUrl, locker.Permission, locker.IsNotAccessible, locker.IsShared)
        {
            NewName = locker.NewName;
            SyncStatus = locker.SyncStatus;
            SyncProgress = locker.SyncProgress;
            SyncErrorFiles = locker.SyncErrorFiles;
            ErrorCode = locker.ErrorCode;
        }
    }
}
