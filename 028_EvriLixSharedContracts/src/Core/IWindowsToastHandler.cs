/*
 * Handles one toast action: CanHandle checks an action label and Handle runs the action.
 */
namespace EvriLix.Shared.Contracts.Core;

public interface IWindowsToastHandler
{
    bool CanHandle(string actionLabel);

    Task Handle();
}
