namespace EvriLix.Shared.Contracts;

/// <summary>
/// Starts background polling that checks whether the server rolled the
/// user back from v1 to v0. When a change is detected the app is
/// restarted so StartPrecheck takes the v0 path on the next launch.
/// </summary>
public interface IMigrationModeBackgroundChecker
{
    /// <summary>
    /// Once started it keeps polling until a mode change is found.
    /// </summary>
    void Start();
}
