/*
 * Initializes, shows, closes or toggles the main window, and opens the tray icon context menu.
 */
namespace EvriLix.Shared.Contracts.UI;

public interface IMainWindowService
{
    void InitializeWindow();

    void ShowWindow();

    void CloseWindow();

    void ToggleShowWindow();

    void ShowTrayIconContextMenu();
}
