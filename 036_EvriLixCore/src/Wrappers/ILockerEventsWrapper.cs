/*
 * Declares sixteen Task operations for locker actions. Most take a Locker, and some take a cloud
 * flag, a view mode or a LockerSource instead.
 */
using System.Threading.Tasks;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Core.Wrappers
{
    public interface ILockerEventsWrapper
    {
        Task SendViewModeSelectionToAnalytics(bool isCloudLocker, FileExplorerViewMode viewEnum);
        Task SendLockerDeleteSuccessToAnalytics(Locker locker);
        Task SendLockerRemoveSuccessToAnalytics(Locker locker);
        Task SendLockerRenameSuccessToAnalytics(Locker locker);
        /// <summary>
        /// The convert intent and convert success operations take only the direction flag.
        /// </summary>
        Task SendConvertLockerSuccessToAnalytics(bool convertToCloud);
        /// <summary>
        /// The create attempt and the two create failures identify the locker by its path string
        /// rather than a Locker. The failures add a label string.
        /// </summary>
        Task SendLockerCreateAttemptToAnalytics(string lockerPath, LockerSource lockerSource);
        Task SendLockerCreateSuccessToAnalytics(Locker locker, LockerSource lockerSource);
        Task SendLockerCreateAppFailureToAnalytics(string lockerPath, string label);
        Task SendLockerCreateUserFailureToAnalytics(string lockerPath, string label);
        /// <summary>
        /// The open operations pass the LockerSource as loadSource.
        /// </summary>
        Task SendOpenLockerSuccessToAnalytics(Locker locker, LockerSource loadSource);
        Task SendOpenLockerAttemptToAnalytics(Locker locker, LockerSource loadSource);
        Task SendOpenLockerAppFailureToAnalytics(Locker locker, LockerSource loadSource);
        Task SendConvertLockerIntentToAnalytics(bool convertToCloud);
        Task SendDeleteLockerAttemptToAnalytics(Locker locker);
        Task SendDeleteLockerAppFailureToAnalytics(Locker locker);
        Task SendSearchActionToAnalytics(bool isCloudLocker);
    }
}
