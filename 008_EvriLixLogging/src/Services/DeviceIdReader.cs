using Microsoft.Win32;

namespace EvriLix.Logging.Services;

public static class DeviceIdReader
{
    /// <summary>
    /// Returned whenever the registry lookup yields nothing or throws; IsFallback compares against
    /// this exact value.
    /// </summary>
    public const string FallbackDeviceId = "DEFAULT";

    /// <summary>
    /// The registry is read once on first access, and the result, fallback included, is cached for
    /// the process lifetime.
    /// </summary>
    private static readonly Lazy<string> LazyDeviceId = new(GetDeviceId);

    private static string GetDeviceId()
    {
        try
        {
            var key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography");
            // A missing key or a missing MachineGuid value falls back instead of throwing.
            return key?.GetValue("MachineGuid")?.ToString() ?? FallbackDeviceId;
        }
        catch
        {
            // Registry access failures (missing key, permissions, transient sandbox issues)
            // are recoverable — logging must still start without the machine id.
            return FallbackDeviceId;
        }
    }

    public static string DeviceId => LazyDeviceId.Value;

    public static bool IsFallback => DeviceId == FallbackDeviceId;
}
