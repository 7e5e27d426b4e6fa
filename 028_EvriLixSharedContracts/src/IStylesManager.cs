/*
 * Initializes styling and switches between dark and light themes by flag.
 */
namespace EvriLix.Shared.Contracts;

public interface IStylesManager
{
    void Init();

    void ChangeTheme(bool isDark);
}
