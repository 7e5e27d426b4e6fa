/*
 * Three asynchronous operations on a Locker; RemoveAccess also takes a SharableItemData argument.
 */
namespace EvriLix.Data.Client.Contracts
{
    using System.Threading.Tasks;

    using EvriLix.Data.Lockers;

    public interface ILockerAccessService
    {
        Task ManageAccess(Locker locker);

        Task RemoveAccess(Locker locker, Data.Config.SharableItemData shareData);

        Task LeaveLocker(Locker locker);
    }
}
