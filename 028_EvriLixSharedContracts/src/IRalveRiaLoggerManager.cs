/*
 * Initializes and shuts down logging for RalveRia.
 */
namespace EvriLix.Shared.Contracts;

public interface IRalveRiaLoggerManager
{
    void Initialize();

    void Shutdown();
}
