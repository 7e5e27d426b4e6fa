/*
 * Declares async share events grouped by where they happen: the shared lockers page, the locker
 * share window, its access points and permission changes. Most take no arguments, and counts are
 * sent as ulong values.
 */
using System.Threading.Tasks;

using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;

namespace EvriLix.Core.Topics.LockerShare
{
    public interface ILockerShareEventsService
    {
        Task SendSharedUsersCount(ulong count);
        Task SendAccessibleSharedLockersCount(ulong count);

        #region SharedLockersPage

        #region Accept

        Task AcceptFail();
        Task AcceptSuccess();

        #endregion

        #region Decline

        Task DeclineFail();
        Task DeclineSuccess();

        #endregion

        #region LeaveLocker

        Task LeaveLockerFail();
        Task LeaveLockerSuccess();

        #endregion

        #endregion

        #region LockerShareWindow

        #region CreateShare

        /// <summary>
        /// Create share events take the Locker, and only the success event also takes an AclEnum
        /// permission.
        /// </summary>
        Task CreateAttempt(Locker locker);
        Task CreateAppFail(Locker locker);
        Task CreateUserFail(Locker locker);
        Task CreateSuccess(Locker locker, AclEnum permission);

        #endregion

        #region Remove Locker from Back Up side bar

        /// <summary>
        /// Removing a locker from the Back Up side bar has its own fail and success pair inside the
        /// share window region.
        /// </summary>
        Task RemoveFromSideBarFail();
        Task RemoveFromSideBarSuccess();

        #endregion

        Task ManageGenericShareTabOpened();

        Task ShareWindowClose();
        Task LeaveLockerShareList();

        /// <summary>
        /// Validation and new-email deletion events take a ShareValidationType, while
        /// CloseReadonlyBanner takes nothing.
        /// </summary>
        Task SendValidationResult(ShareValidationType shareType);
        Task DeleteNewEmail(ShareValidationType shareType);
        Task CloseReadonlyBanner();

        #region Remove User Access

        Task OwnerRemoveAccessFail();
        Task OwnerRemoveAccessSuccess();

        #endregion

        #endregion

        #region ShareWindowAccessPoints

        /// <summary>
        /// Access point events take no arguments and differ only by entry point: preview panel,
        /// context menu or top menu.
        /// </summary>
        Task ManageShareFromPreviewPanel();
        Task ManageShareFromContextMenu();
        Task ManageLeaveLockerFromContextMenu();
        Task ManageShareFromTopMenu();

        #endregion

        #region Permission Change

        Task PermissionChangeSuccess();
        Task PermissionChangeFail();

        #endregion
    }
}
