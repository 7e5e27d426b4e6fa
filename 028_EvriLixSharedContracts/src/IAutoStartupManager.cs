/*
 * Enables, disables and reports the app's automatic run at startup.
 */
namespace EvriLix.Shared.Contracts;

public interface IAutoStartupManager
{
    void EnableAutoRun();

    void DisableAutoRun();

    bool IsAutoRunEnabled();
}
