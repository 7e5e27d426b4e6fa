using System.Threading.Tasks;

using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;

namespace EvriLix.Core.Topics.Common.LockerEvents
{
    /// <summary>
    /// Split out from ICommonLockerEventsService so the creation events can be used on their own.
    /// </summary>
    public interface ICommonLockerCreationEventsService
    {
        #region LockerCreate

        //  This is to be fired when Locker Creation Screen gets initiated
        Task CreateLockerAppFailure(string label);
        /// <summary>
        /// Failures carry a label, while the attempt carries the entry point.
        /// </summary>
        Task CreateLockerUserFailure(string label);
        Task CreateLockerAttempt(LockerSource lockerSource);

        //  This is to be fired when the Locker has been created
        Task CreateLockerSuccess(LockerSource lockerSource, Locker locker);

        #endregion
    }

    public interface ICommonLockerEventsService : ICommonLockerCreationEventsService
    {
        #region ViewMode

        /// <summary>
        /// Called to indicate the selection of a specific view mode.
        /// </summary>
        /// <param name="viewEnum">The selected view mode</param>
        Task ViewModeSelection(FileExplorerViewMode viewEnum);

        #endregion

        #region LockerOpen

        /// <summary>
        /// Called when Locker has been decrypted successfully.
        /// </summary>
        /// <param name="locker">The locker</param>
        /// <param name="loadSource">The entry point that caused the call of openLocker function</param>
        Task OpenLockerSuccess(Locker locker, LockerSource loadSource);

        /// <summary>
        /// Called when Locker load process has finished with an App failure.
        /// </summary>
        /// <param name="locker">The locker</param>
        /// <param name="loadSource">The entry point that caused the call of openLocker function</param>
        Task OpenLockerAppFailure(Locker locker, LockerSource loadSource);

        /// <summary>
        /// Called when the load process started.
        /// </summary>
        /// <param name="locker">The locker</param>
        /// <param name="loadSource">The entry point that caused the call of openLocker function</param>
        Task OpenLockerAttempt(Locker locker, LockerSource loadSource);
        #endregion

        #region LockerRemove

        Task RemoveLockerSuccess();

        #endregion

        #region LockerRename

        Task RenameLockerSuccess();

        #endregion

        #region LockerDelete

        Task DeleteLockerSuccess(Locker locker);
        Task DeleteLockerAppFailure(Locker locker);
        Task DeleteLockerAttempt(Locker locker);

        #endregion

        /// <summary>
        /// Records that a search was run; nothing about the search is attached.
        /// </summary>
        Task SearchAction();
    }
}
