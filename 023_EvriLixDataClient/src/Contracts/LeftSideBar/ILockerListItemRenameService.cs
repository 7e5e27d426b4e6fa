/*
 * Rename flow for a locker list item. Initialize and cancel are synchronous, while the rename
 * itself is awaited.
 */
namespace EvriLix.Data.Client.Contracts.LeftSideBar
{
    using System.Threading.Tasks;

    public interface ILockerListItemRenameService
    {
        Task RenameLocker(ILockerListItemViewModel item);

        void RenameInitialize(ILockerListItemViewModel sideBarItem);

        void CancelRename(ILockerListItemViewModel sideBarItem);
    }
}
