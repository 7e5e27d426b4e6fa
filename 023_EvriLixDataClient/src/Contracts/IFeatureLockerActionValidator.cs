/*
 * Five yes/no checks, each taking a Locker, for whether a given locker action is permitted.
 */
namespace EvriLix.Data.Client.Contracts
{
    using EvriLix.Data.Lockers;

    public interface IFeatureLockerActionValidator
    {
        bool CanEditAddDeleteFiles(Locker locker);

        bool CanHandleUserAccess(Locker locker);

        bool CanHandleOwnerAccess(Locker locker);

        bool CanRenameLocker(Locker locker);

        bool CanDeleteLocker(Locker locker);
    }
}
