/*
 * Builds an ILockerListItemViewModel for a Locker and separately reports which LockerListItemType
 * that locker maps to.
 */
namespace EvriLix.Data.Client.Contracts
{
    using EvriLix.Data.Client.Contracts.LeftSideBar;
    using EvriLix.Data.Client.Enums;
    using EvriLix.Data.Lockers;

    public interface ILockerListItemViewModelFactory
    {
        ILockerListItemViewModel Create(Locker locker);

        LockerListItemType GetLockerListItemType(Locker locker);
    }
}
