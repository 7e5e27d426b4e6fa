/*
 * Finds a top-level window by class and title, checks that its owning process runs from an
 * expected executable path, and pins it topmost with focus, repeating the check until cancelled;
 * it also refreshes open shell windows. In the repeat path, BringWindowOnTopRepeated calls
 * BringWindowsHelloOnTop, which goes through FindWindow, ValidateProcessName and
 * BringWindowTopMost in that order. Shared state is limited to the injected logger, the settings
 * service that performs the foreground switch, and the fixed retry delays.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using EvriLix.SystemBase.WinApi;

namespace EvriLix.Core.Helpers
{
    [AppScope(Scope.Single)]
    public class WindowsHelperService : IWindowsHelperService
    {
        private const int SHCNE_INTERRUPT = 0x08000000;
        private const int SHCNF_FLUSH = 0x1000;
        /// <summary>
        /// With at most 10 tries 250 ms apart, a window that never appears costs about 2.5 s per
        /// search.
        /// </summary>
        private const int WINDOW_FIND_RETRY_COUNT = 10;
        private readonly IMelranexLogger _logger;
        private readonly IWindowsSettingsGrpcService _windowsSettingsGrpcService;
        private readonly TimeSpan _windowFindRetryDelay = TimeSpan.FromMilliseconds(250);
        /// <summary>
        /// Poll interval while the found window still exists; a new search starts only when
        /// IsWindow reports the handle invalid.
        /// </summary>
        private readonly TimeSpan _handleCheckRetryDelay = TimeSpan.FromMilliseconds(500);

        public WindowsHelperService(IWindowsSettingsGrpcService windowsSettingsGrpcService, IMelranexLogger logger)
        {
            _windowsSettingsGrpcService = windowsSettingsGrpcService;
            _logger = logger;
        }

        public void RefreshWindowsExplorer()
        {
            NativeMethods.SHChangeNotify(SHCNE_INTERRUPT, SHCNF_FLUSH, IntPtr.Zero, IntPtr.Zero);

            var shell = new SHDocVw.ShellWindows();
            foreach (SHDocVw.InternetExplorer window in shell)
            {
                window.Refresh();
            }
        }

        /// <summary>
        /// Retrieves the full file path of the process that owns a window.
        /// </summary>
        /// <param name="windowHandle">Window handle</param>
        /// <returns>Window owner process full path</returns>
        public string GetWindowOwnerProcessFullPath(IntPtr windowHandle)
        {
            int focusedProcessId;
            NativeMethods.GetWindowThreadProcessId(windowHandle, out focusedProcessId);

            // GetProcessById throws when no process has that id; the null-conditionals only turn a
            // missing main module into null.
            return Process.GetProcessById(focusedProcessId)?.MainModule?.FileName;
        }

        /// <summary>
        /// Brings window to the front and focuses on it.
        /// </summary>
        /// <param name="hWnd">Window handle</param>
        public void BringWindowTopMost(IntPtr hWnd)
        {
            // If the bounds cannot be read, nothing happens. Otherwise SetWindowPos gets the Win32
            // topmost value (-1) with the current bounds, so the window keeps its place and size:
            // Left 100 and Right 900 give a width of 800.
            if (NativeMethods.GetWindowRect(hWnd, out RECT windowLocation))
            {
                NativeMethods.SetWindowPos(hWnd, new IntPtr(-1), windowLocation.Left, windowLocation.Top,
                    windowLocation.Right - windowLocation.Left, windowLocation.Bottom - windowLocation.Top, 0);

                NativeMethods.SetFocus(hWnd);
                _windowsSettingsGrpcService.SetForegroundWindow(hWnd);
            }
        }

        public async Task BringWindowOnTopRepeated(string className, string windowName, string processFullPath,
            CancellationToken cancellationToken)
        {
            try
            {
                // A failed search returns zero, which fails IsWindow, so the loop searches again
                // on its next pass.
                IntPtr handle = await BringWindowsHelloOnTop(className, windowName, processFullPath);
                while (!cancellationToken.IsCancellationRequested)
                {
                    if (NativeMethods.IsWindow(handle))
                    {
                        await Task.Delay(_handleCheckRetryDelay);
                    }
                    else
                    {
                        // FindWindow waits 250 ms per attempt, so a missing window is retried at
                        // that pace rather than in a tight loop.
                        handle = await BringWindowsHelloOnTop(className, windowName, processFullPath);
                    }
                }
            }
            catch (System.Exception e)
            {
                _logger.Error("Failed to bring window on top", e);
            }
        }

        private async Task<IntPtr> BringWindowsHelloOnTop(string className, string windowName, string processFullPath)
        {
            IntPtr processHandle = await FindWindow(className, windowName);
            if (processHandle == IntPtr.Zero)
            {
                _logger.Warning("Failed to find Windows Hello window");
                return IntPtr.Zero;
            }

            // A blank expected path rejects every window.
            if (string.IsNullOrWhiteSpace(processFullPath) || !ValidateProcessName(processHandle, processFullPath))
            {
                _logger.Warning("Handle belongs to unexpected process");
                return IntPtr.Zero;
            }

            BringWindowTopMost(processHandle);
            return processHandle;
        }

        private bool ValidateProcessName(IntPtr processHandle, string processFullPath)
        {
            return GetWindowOwnerProcessFullPath(processHandle).EqualsIgnoringCase(processFullPath);
        }

        private async Task<IntPtr> FindWindow(string className, string windowName)
        {
            var tries = 0;
            var handle = IntPtr.Zero;
            while (tries < WINDOW_FIND_RETRY_COUNT && handle == IntPtr.Zero)
            {
                handle = NativeMethods.FindWindow(className, windowName);
                // The delay follows every attempt, including a successful one, so even an
                // immediate hit returns after 250 ms.
                await Task.Delay(_windowFindRetryDelay);
                tries++;
            }

            return handle;
        }
    }
}
