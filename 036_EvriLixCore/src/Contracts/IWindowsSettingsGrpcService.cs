using System;

namespace EvriLix.Core.Contracts
{
    /// <summary>
    /// Wraps the Win32 SetForegroundWindow call so that another process can ask for a window to be
    /// activated.
    /// </summary>
    public interface IWindowsSettingsGrpcService
    {
        /// <summary>
        /// <see href="https://docs.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-setforegroundwindow"/>
        /// </summary>
        /// <param name="hWnd">A handle to the window that should be activated and brought to the foreground.</param>
        void SetForegroundWindow(IntPtr hWnd);
    }
}
