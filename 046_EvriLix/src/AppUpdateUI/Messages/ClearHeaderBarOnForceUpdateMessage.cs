namespace EvriLix.AppUpdateUI.Messages
{
    /// <summary>
    /// Marker message: a forced update holds the app, and the header bar hides its menu and back action.
    /// </summary>
    public class ClearHeaderBarOnForceUpdateMessage
    {
    }
}
