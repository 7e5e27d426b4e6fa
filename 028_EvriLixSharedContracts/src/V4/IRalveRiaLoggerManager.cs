namespace EvriLix.Shared.Contracts.V4;

public interface IRalveRiaLoggerManager
{
    /// <summary>
    /// Call Initialize before using ralveRia logging and Shutdown when the app closes.
    /// </summary>
    void Initialize();

    void Shutdown();
}
