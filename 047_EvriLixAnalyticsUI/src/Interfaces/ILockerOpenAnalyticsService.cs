using EvriLix.Data.Enums;

namespace EvriLix.AnalyticsUI.Interfaces
{
    /// <summary>
    /// Switched and AutoOpen sources send nothing, and all others send an Opened event.
    /// </summary>
    public interface ILockerOpenAnalyticsService
    {
        /// <summary>
        /// Sends open locker event depending on loadSource (switched or loaded on Main client startup).
        /// </summary>
        void OpenLocker(bool isCloudLocker, LockerSource loadSource);
    }
}
