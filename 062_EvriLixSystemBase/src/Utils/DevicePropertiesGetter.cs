using System;
using System.Runtime.InteropServices;
using DeviceId;
using DeviceId.Windows;
using Microsoft.Win32;

namespace EvriLix.SystemBase.Utils
{
    /// <summary>
    /// Properties of this device that analytics reports.
    /// </summary>
    public static class DevicePropertiesGetter
    {
        private const int SM_CXSCREEN = 0;
        private const int SM_CYSCREEN = 1;
        private const string BIOS_KEY = @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS";

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// The primary screen's size in pixels as width x height, e.g. "1920x1080"; empty where there is no Windows desktop.
        /// </summary>
        public static string MainScreenResolution()
        {
            if (!OperatingSystem.IsWindows())
            {
                return string.Empty;
            }

            return $"{GetSystemMetrics(SM_CXSCREEN)}x{GetSystemMetrics(SM_CYSCREEN)}";
        }

        /// <summary>
        /// The maker of the computer as its firmware names it; empty where there is none.
        /// </summary>
        public static string Manufacturer() => BiosValue("SystemManufacturer");

        public static string Model() => BiosValue("SystemProductName");

        /// <summary>
        /// Stays the same on one machine: its network card's MAC address and, on Windows, its motherboard serial.
        /// </summary>
        public static string DeviceFingerPrint()
        {
            return new DeviceIdBuilder()
                .AddMacAddress()
                .OnWindows(windows => windows.AddMotherboardSerialNumber())
                .ToString();
        }

        public static string TimeZone() => TimeZoneInfo.Local.Id;

        public static string OS() => RuntimeInformation.OSDescription;

        private static string BiosValue(string name)
        {
            return OperatingSystem.IsWindows() ? Registry.GetValue(BIOS_KEY, name, null) as string ?? string.Empty : string.Empty;
        }
    }
}
