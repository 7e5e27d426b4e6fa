using System;
using EvriLix.Data.Contracts;
using EvriLix.Data.Lockers;
using EvriLix.Data.Events;

namespace EvriLix.Core.Contracts
{
    public interface ICloudService
    {
        /// <summary>
        /// Raised when a legacy locker's sync ends; the flag tells whether it succeeded.
        /// </summary>
        event EventHandler<bool> LegacyLockerSyncCompleted;

        void DoShowErrorMessage(string message);

        void UpdateMetadataByFilesystem(Locker locker, ILockerContainer lockerContainer, FileSystemChangeArgs args);

        void Stop();
    }
}
