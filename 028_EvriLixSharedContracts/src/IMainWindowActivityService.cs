/*
 * Reports whether the main window is currently visible.
 */
namespace EvriLix.Shared.Contracts;

public interface IMainWindowActivityService
{
    bool IsVisible { get; }
}
