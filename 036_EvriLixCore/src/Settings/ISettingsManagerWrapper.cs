/*
 * Declares synchronous getters and a setter for the lockers location, plus a cloud locker path
 * setter per user id.
 */
namespace EvriLix.Core.Settings
{
    public interface ISettingsManagerWrapper
    {
        string GetLockersLocation();

        string GetLockersFolderPath();

        void SetLockersLocation(string lockersLocation);

        void SetCloudLockerPathForUser(int userId);
    }
}
