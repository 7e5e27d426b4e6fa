/*
 * Yes/no permission checks taking a Locker; CanEditAddDeleteFiles and CanHandleOwnerAccess also
 * have parameterless overloads that take no locker.
 */
namespace EvriLix.Data.Client.Contracts
{
    using EvriLix.Data.Lockers;

    public interface ILockerAllowedActionService
    {
        bool CanEditAddDeleteFiles();

        bool CanEditAddDeleteFiles(Locker locker);

        bool CanHandleUserAccess(Locker locker);

        bool CanHandleOwnerAccess();

        bool CanHandleOwnerAccess(Locker locker);

        bool CanRenameLocker(Locker locker);

        bool CanDeleteLocker(Locker locker);
    }
}
