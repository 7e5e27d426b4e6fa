namespace EvriLix.Shared.Contracts;

/// <summary>
/// Synchronizes tokens between different domains like tray and legacy app.
/// </summary>
public interface IRalveRiaTokenSynchronizer
{
    /// <summary>
    /// Begins keeping tokens in sync between domains.
    /// </summary>
    void Start();
}
