using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace EvriLix.UI.Core;

/// <summary>
/// Writes to <see cref="System.Windows.Clipboard"/>, treating Win32 CLIPBRD_E_CANT_OPEN
/// (0x800401D0, "Clipboard is currently in use") as transient: returns false instead of
/// throwing into the caller's event handler.
/// </summary>
public static class ClipboardWriter
{
    /// <summary>
    /// The HRESULT is held as a signed int because COMException.HResult is an int.
    /// </summary>
    private const int ClipboardBusy = unchecked((int)0x800401D0);
    private const int Attempts = 5;
    private static readonly TimeSpan RetryDelay = TimeSpan.FromMilliseconds(80);

    public static async Task<bool> TrySetText(string text)
    {
        // Five attempts with 80 ms between them, so about 320 ms of waiting at most before giving
        // up.
        for (var attempt = 1; attempt <= Attempts; attempt++)
        {
            try
            {
                System.Windows.Clipboard.SetText(text);
                return true;
            }
            catch (COMException ex) when (ex.HResult == ClipboardBusy && attempt < Attempts)
            {
                await Task.Delay(RetryDelay);
            }
            catch (COMException)
            {
                return false;
            }
        }

        // Reached only if the loop exits without returning, which the handlers above never allow.
        return false;
    }
}
