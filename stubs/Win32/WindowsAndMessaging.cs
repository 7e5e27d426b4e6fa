// Stand-in for the CsWin32-generated Windows.Win32.UI.WindowsAndMessaging surface (Microsoft.Windows.CsWin32, not served):
// MessageBox, which EvriLix.App's start shows when the installation is damaged, as a plain DllImport declaration.
using System;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Windows.Win32.UI.WindowsAndMessaging
{
    [Flags]
    public enum MESSAGEBOX_STYLE : uint
    {
        MB_OK = 0x00000000U,
        MB_ICONERROR = 0x00000010U,
        MB_SETFOREGROUND = 0x00010000U,
    }

    public enum MESSAGEBOX_RESULT
    {
        IDOK = 1,
        IDCANCEL = 2,
    }
}

namespace Windows.Win32
{
    public static partial class PInvoke
    {
        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "MessageBoxW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern MESSAGEBOX_RESULT MessageBox(HWND hWnd, string lpText, string lpCaption, MESSAGEBOX_STYLE uType);
    }
}
