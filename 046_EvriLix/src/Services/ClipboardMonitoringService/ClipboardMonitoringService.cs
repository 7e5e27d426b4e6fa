using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Services.ClipboardMonitoringService
{
    /// <summary>
    /// Raises ClipboardUpdated whenever the system clipboard changes, through a message-only window
    /// registered as a clipboard format listener.
    /// </summary>
    [AppScope(Scope.Shared, true)]
    public class ClipboardMonitoringService : IClipboardMonitoringService
    {
        private const int WM_CLIPBOARDUPDATE = 0x031D;
        private static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);

        private readonly HwndSource _source;

        public event EventHandler ClipboardUpdated;

        public ClipboardMonitoringService()
        {
            _source = new HwndSource(new HwndSourceParameters(nameof(ClipboardMonitoringService)) { ParentWindow = HWND_MESSAGE });
            _source.AddHook(WndProc);
            AddClipboardFormatListener(_source.Handle);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_CLIPBOARDUPDATE)
                ClipboardUpdated?.Invoke(this, EventArgs.Empty);

            return IntPtr.Zero;
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool AddClipboardFormatListener(IntPtr hwnd);
    }
}
