/*
 * Restarts the local machine through Win32. Restart first enables the shutdown privilege on the
 * current process token via TryAddShutdownPrivileges, then asks Windows to reboot, and closes the
 * token handle afterwards. A failure of the token, privilege-lookup, adjust or shutdown call
 * throws a Win32Exception carrying the last error code.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Security;
using Windows.Win32.System.Shutdown;
using EvriLix.Shared.Contracts;

namespace EvriLix.Shared.Services;

[ExcludeFromCodeCoverage(Justification = "It's a simple wrapper")]
internal unsafe class SystemRestartService : ISystemRestartService
{
    private const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
    /// <summary>
    /// Zero means the restart begins without a waiting period.
    /// </summary>
    private const int TIMEOUT_SEC = 0;

    // https://learn.microsoft.com/en-us/windows/win32/troubleshoot/shutdownex-to-restart-the-computer
    public void Restart()
    {
        var restartTokenHandle = HANDLE.Null;

        try
        {
            restartTokenHandle = TryAddShutdownPrivileges();

            // https://learn.microsoft.com/en-us/windows/win32/api/winreg/nf-winreg-initiatesystemshutdownexw#remarks
            var success = PInvoke.InitiateSystemShutdownEx(
                null,
                null,
                TIMEOUT_SEC,
                false,
                true,
                SHUTDOWN_REASON.SHTDN_REASON_FLAG_PLANNED);

            if (!success)
            {
                var error = Marshal.GetLastWin32Error();
                throw new Win32Exception(error, "Failed to reboot system");
            }
        }
        finally
        {
            // HANDLE.Null means TryAddShutdownPrivileges returned no handle, so there is nothing
            // to close.
            if (restartTokenHandle != HANDLE.Null)
            {
                PInvoke.CloseHandle(restartTokenHandle);
            }
        }
    }

    private static HANDLE TryAddShutdownPrivileges()
    {
        var proc = Process.GetCurrentProcess();
        HANDLE restartTokenHandle;
        var success = PInvoke.OpenProcessToken(
            new HANDLE(proc.Handle),
            TOKEN_ACCESS_MASK.TOKEN_QUERY | TOKEN_ACCESS_MASK.TOKEN_ADJUST_PRIVILEGES,
            &restartTokenHandle);

        if (!success)
        {
            var error = Marshal.GetLastWin32Error();
            throw new Win32Exception(error, "Failed to open process token handle");
        }

        // Holds one privilege entry, marked enabled; the lookup below fills in its LUID for the
        // shutdown privilege on the local system (null system name).
        TOKEN_PRIVILEGES blr = new()
        {
            PrivilegeCount = 1,
            Privileges = new()
        };

        blr.Privileges[0].Attributes = TOKEN_PRIVILEGES_ATTRIBUTES.SE_PRIVILEGE_ENABLED;

        success = PInvoke.LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, out blr.Privileges[0].Luid);

        if (!success)
        {
            var error = Marshal.GetLastWin32Error();
            throw new Win32Exception(error, "Failed to open lookup shutdown privilege");
        }

        // Passing false leaves other privileges as they are, and the zero-length buffer and null
        // pointers mean the previous state is not returned.
        success = PInvoke.AdjustTokenPrivileges(restartTokenHandle, false, &blr, 0, null, null);

        if (!success)
        {
            var error = Marshal.GetLastWin32Error();
            throw new Win32Exception(error, "Failed to adjust process token privileges");
        }

        return restartTokenHandle;
    }
}
