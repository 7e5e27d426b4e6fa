/*
 * Debug menu implementation whose Show does nothing.
 */
using EvriLix.Shared.Contracts;

namespace EvriLix.UI;

internal class NoOpDebugMenu : IDebugMenu
{
    public void Show()
    {
    }
}
