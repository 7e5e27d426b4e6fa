namespace EvriLix.AppUpdateUI.Messages
{
    /// <summary>
    /// Marker message: a forced update holds the app, and the shell shows its forced-update screen.
    /// </summary>
    public class ActivateForceUpdateScreen
    {
    }
}
