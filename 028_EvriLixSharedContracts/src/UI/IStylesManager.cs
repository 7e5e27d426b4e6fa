namespace EvriLix.Shared.Contracts.UI;

public interface IStylesManager
{
    void Init();

    /// <summary>
    /// Switches between the dark and light theme; Init should run first.
    /// </summary>
    void ChangeTheme(bool isDark);
}
