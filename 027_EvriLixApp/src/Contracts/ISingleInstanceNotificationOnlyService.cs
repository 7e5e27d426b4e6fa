namespace EvriLix.App.Contracts;

/// <summary>
/// Lets a secondary launch ask the running instance to show its window.
/// </summary>
public interface ISingleInstanceNotificationOnlyService
{
    /// <summary>
    /// Triggers app instance to show the window.
    /// </summary>
    public void ShowApp();
}
