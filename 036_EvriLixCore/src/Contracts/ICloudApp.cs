using System;
using System.Threading.Tasks;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;
using EvriLix.Data.Lockers;

namespace EvriLix.Core.Contracts
{
    /// <summary>
    /// The main app's side of its messaging with the tray process (the app's CommunicationService).
    /// </summary>
    public interface ICloudApp
    {
        /// <summary>
        /// Raised when the tray reports whether a sync is running.
        /// </summary>
        event EventHandler<bool> UpdateAggregatedSyncStatus;

        void Initialize();

        void Shutdown();

        void ConvertLocker(Locker lockerToConvert, string destination);

        Task<Result<TryLoadLockerResult>> TryLoadLocker(string path);
    }
}
