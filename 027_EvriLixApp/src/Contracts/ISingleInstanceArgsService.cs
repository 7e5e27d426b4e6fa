namespace EvriLix.App.Contracts;

/// <summary>
/// Forwards launch arguments from a secondary launch to the running instance.
/// </summary>
public interface ISingleInstanceArgsService
{
    /// <summary>
    /// Passes launch arguments to other app instances. Should only be used in context of single instance servers.
    /// </summary>
    public void PassArgs(string args);
}
