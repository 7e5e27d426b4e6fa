// Stand-in for the CsWin32-generated Windows.Win32 power surface (Microsoft.Windows.CsWin32, not served) that the sync
// engine's PowerStateMonitor calls: RegisterSuspendResumeNotification and UnregisterSuspendResumeNotification (USER32),
// DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS with its PDEVICE_NOTIFY_CALLBACK_ROUTINE, and REGISTER_NOTIFICATION_FLAGS, as plain
// DllImport declarations.
using System;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.System.Power;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Windows.Win32.System.Power
{
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public unsafe delegate uint PDEVICE_NOTIFY_CALLBACK_ROUTINE(void* Context, uint Type, void* Setting);

    public unsafe partial struct DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
    {
        public PDEVICE_NOTIFY_CALLBACK_ROUTINE Callback;
        public void* Context;
    }

    public readonly partial struct HPOWERNOTIFY
    {
        public bool IsNull => Value == default;
    }
}

namespace Windows.Win32.UI.WindowsAndMessaging
{
    [Flags]
    public enum REGISTER_NOTIFICATION_FLAGS : uint
    {
        DEVICE_NOTIFY_WINDOW_HANDLE = 0,
        DEVICE_NOTIFY_SERVICE_HANDLE = 1,
        DEVICE_NOTIFY_CALLBACK = 2,
        DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 4,
    }
}

namespace Windows.Win32
{
    public static partial class PInvoke
    {
        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern HPOWERNOTIFY RegisterSuspendResumeNotification(HANDLE hRecipient, REGISTER_NOTIFICATION_FLAGS Flags);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern BOOL UnregisterSuspendResumeNotification(HPOWERNOTIFY Handle);
    }
}
