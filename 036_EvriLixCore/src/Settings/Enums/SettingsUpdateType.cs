namespace EvriLix.Core.Settings.Enums
{
    /// <summary>
    /// Which settings changed, as SettingsManager.SettingsUpdated tells its handlers.
    /// </summary>
    public enum SettingsUpdateType
    {
        GlobalLoaded,
        GlobalUpdated,
        CloudPath,
        Recent,
    }
}
