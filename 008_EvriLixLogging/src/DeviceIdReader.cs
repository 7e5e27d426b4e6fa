/*
 * Reads the registry MachineGuid value once, on first access, and exposes it as DeviceId; a
 * missing key or value, or any exception, yields DEFAULT, which IsFallback detects.
 */
using System;
using Microsoft.Win32;

namespace EvriLix.Logging;

public static class DeviceIdReader
{
    public const string FallbackDeviceId = "DEFAULT";

    private static string GetDeviceId()
    {
        try
        {
            return Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography")?.GetValue("MachineGuid")?.ToString() ?? FallbackDeviceId;
        }
        catch
        {
            return FallbackDeviceId;
        }
    }

    private static readonly Lazy<string> LazyDeviceId = new(GetDeviceId);

    public static string DeviceId => LazyDeviceId.Value;
    public static bool IsFallback => DeviceId == FallbackDeviceId;
}
