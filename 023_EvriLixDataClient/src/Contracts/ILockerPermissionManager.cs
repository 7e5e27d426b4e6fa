/*
 * Adds two parameterless checks that take no locker to IFeatureLockerActionValidator.
 */
namespace EvriLix.Data.Client.Contracts
{
    public interface ILockerPermissionManager : IFeatureLockerActionValidator
    {
        bool CanEditAddDeleteFiles();

        bool CanHandleOwnerAccess();
    }
}
