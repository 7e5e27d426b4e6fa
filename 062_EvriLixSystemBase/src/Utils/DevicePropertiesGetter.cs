using System;
using System.Runtime.InteropServices;

namespace EvriLix.SystemBase.Utils
{
    /// <summary>
    /// Properties of this device that analytics reports.
    /// </summary>
    public static class DevicePropertiesGetter
    {
        private const int SM_CXSCREEN = 0;
        private const int SM_CYSCREEN = 1;

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// The primary screen's size in pixels as "width x height" (e.g. "1920x1080"); empty where there is no Windows desktop.
        /// </summary>
        public static string MainScreenResolution()
        {
            if (!OperatingSystem.IsWindows())
            {
                return string.Empty;
            }

            return $"{GetSystemMetrics(SM_CXSCREEN)}x{GetSystemMetrics(SM_CYSCREEN)}";
        }
    }
}
