/*
 * Shows the debug menu through one call with no arguments or result.
 */
namespace EvriLix.Shared.Contracts;

public interface IDebugMenu
{
    void Show();
}
