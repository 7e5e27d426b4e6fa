namespace EvriLix.Core.Settings
{
    /// <summary>
    /// What the app's and the tray's settings sync services have in common: the user settings
    /// manager of each process syncs through the other process's one.
    /// </summary>
    public interface IUserSettingsSyncService
    {
    }
}
