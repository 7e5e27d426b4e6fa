/*
 * Reads the mouse cursor position in screen coordinates, reporting whether it succeeded.
 */
using System.Drawing;
using Windows.Win32;

namespace EvriLix.Shared;

public static class MonitorHelper
{
    public static bool TryGetCursorPosition(out Point cursor) => (bool)PInvoke.GetCursorPos(out cursor);
}
