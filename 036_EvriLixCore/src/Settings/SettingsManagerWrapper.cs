/*
 * Instance form of the static SettingsManager for code that takes ISettingsManagerWrapper. Each
 * method forwards its call unchanged, and SetCloudLockerPathForUser maps to
 * SettingsManager.SetCloudLockerPath.
 */
namespace EvriLix.Core.Settings
{
    public class SettingsManagerWrapper : ISettingsManagerWrapper
    {
        public string GetLockersLocation()
        {
            return SettingsManager.GetLockersLocation();
        }

        public string GetLockersFolderPath()
        {
            return SettingsManager.GetLockersFolderPath();
        }

        public void SetLockersLocation(string lockersLocation)
        {
            SettingsManager.SetLockersLocation(lockersLocation);
        }

        public void SetCloudLockerPathForUser(int userId)
        {
            SettingsManager.SetCloudLockerPath(userId);
        }
    }
}
