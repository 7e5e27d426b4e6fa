/*
 * Initializes, shows, closes and toggles the main window, and shows the tray icon menu.
 */
namespace EvriLix.Shared.Contracts;

public interface IMainWindowService
{
    void InitializeWindow();

    void ShowWindow();

    void CloseWindow();

    void ToggleShowWindow();

    void ShowTrayIconContextMenu();
}
