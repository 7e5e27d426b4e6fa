/*
 * Restarts the local Windows machine. Restart first enables the shutdown privilege on the current
 * process token, then requests a planned reboot with no timeout and without forcing applications
 * closed. A failure at any step throws Win32Exception carrying the last Win32 error. The token
 * handle returned by TryAddShutdownPrivileges is closed in finally, whether or not the shutdown
 * call succeeds.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using EvriLix.Shared.Contracts;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Security;
using Windows.Win32.System.Shutdown;

namespace EvriLix.Shared;

internal class SystemRestartService : ISystemRestartService
{
    private const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";

    private const int TIMEOUT_SEC = 0;

    public unsafe void Restart()
    {
        var processHandle = HANDLE.Null;
        try
        {
            processHandle = TryAddShutdownPrivileges();
            // The null machine name targets the local computer and the null message shows no text.
            // A timeout of 0 starts at once, false leaves applications unforced, and true asks for
            // a reboot instead of a power-off.
            if (!PInvoke.InitiateSystemShutdownEx(null, null, TIMEOUT_SEC, false, true, SHUTDOWN_REASON.SHTDN_REASON_FLAG_PLANNED))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Failed to reboot system");
            }
        }
        finally
        {
            if (processHandle != HANDLE.Null)
            {
                PInvoke.CloseHandle(processHandle);
            }
        }
    }

    private static unsafe HANDLE TryAddShutdownPrivileges()
    {
        if (!PInvoke.OpenProcessToken(new HANDLE(Process.GetCurrentProcess().Handle), TOKEN_ACCESS_MASK.TOKEN_QUERY | TOKEN_ACCESS_MASK.TOKEN_ADJUST_PRIVILEGES, out var pinvokeProcessHandle))
        {
            throw new Win32Exception(Marshal.GetLastWin32Error(), "Failed to open process token handle");
        }

        // The privileges array holds a single inline entry, so a count of 1 covers exactly the
        // slot filled below.
        var tokenPrivileges = new TOKEN_PRIVILEGES { PrivilegeCount = 1, Privileges = default };
        tokenPrivileges.Privileges[0].Attributes = TOKEN_PRIVILEGES_ATTRIBUTES.SE_PRIVILEGE_ENABLED;
        // The privilege name is looked up to fill in its local identifier before the adjustment
        // call.
        if (!PInvoke.LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, out tokenPrivileges.Privileges[0].Luid))
        {
            throw new Win32Exception(Marshal.GetLastWin32Error(), "Failed to open lookup shutdown privilege");
        }

        if (!PInvoke.AdjustTokenPrivileges(pinvokeProcessHandle, false, &tokenPrivileges, 0, null, null))
        {
            throw new Win32Exception(Marshal.GetLastWin32Error(), "Failed to adjust process token privileges");
        }

        // The caller owns this token handle and must close it.
        return pinvokeProcessHandle;
    }
}
