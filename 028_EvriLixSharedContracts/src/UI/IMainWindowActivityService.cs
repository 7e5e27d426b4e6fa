/*
 * Reports through a read-only flag whether the main window is visible.
 */
namespace EvriLix.Shared.Contracts.UI;

public interface IMainWindowActivityService
{
    bool IsVisible { get; }
}
