namespace EvriLix.Shared;

/// <summary>
/// Where the app is in its lifecycle, for the code that reports errors or asks the user while it closes.
/// </summary>
public static class AppLifecycleInformation
{
    /// <summary>
    /// Set once shutdown has begun: by the start's exit handling or the main window closing.
    /// </summary>
    public static bool IsAppShutdownInProgress { get; set; }
}
