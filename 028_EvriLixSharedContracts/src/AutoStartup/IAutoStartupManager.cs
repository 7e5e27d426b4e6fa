/*
 * Turns the app's run-at-startup setting on or off and reads its current state.
 */
namespace EvriLix.Shared.Contracts.AutoStartup;

public interface IAutoStartupManager
{
    void EnableAutoRun();

    void DisableAutoRun();

    bool IsAutoRunEnabled();
}
