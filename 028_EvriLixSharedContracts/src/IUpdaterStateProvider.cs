/*
 * Returns a text summary of updater state and its service log path.
 */
namespace EvriLix.Shared.Contracts;

public interface IUpdaterStateProvider
{
    string GetStateSummary();

    string GetServiceLogPath();
}
