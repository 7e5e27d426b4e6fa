// Stand-in for the DeviceId.Windows package, which no registry serves: the Windows half of
// DeviceIdBuilder that the analytics client id uses (OnWindows, AddMotherboardSerialNumber).
using System;
using System.Management;

namespace DeviceId.Windows;

/// <summary>
/// Adds the Windows-only components to the builder it wraps.
/// </summary>
public sealed class WindowsDeviceIdBuilder
{
    private readonly DeviceIdBuilder _builder;

    internal WindowsDeviceIdBuilder(DeviceIdBuilder builder)
    {
        _builder = builder;
    }

    /// <summary>
    /// The motherboard's serial number, as WMI reports it (Win32_BaseBoard.SerialNumber).
    /// </summary>
    public WindowsDeviceIdBuilder AddMotherboardSerialNumber()
    {
        _builder.AddComponent("MotherboardSerialNumber", new WmiComponent("Win32_BaseBoard", "SerialNumber"));
        return this;
    }
}

public static class WindowsDeviceIdBuilderExtensions
{
    /// <summary>
    /// Runs the Windows additions on Windows; elsewhere the builder stays as it is.
    /// </summary>
    public static DeviceIdBuilder OnWindows(this DeviceIdBuilder builder, Action<WindowsDeviceIdBuilder> windowsBuilder)
    {
        if (OperatingSystem.IsWindows())
        {
            windowsBuilder(new WindowsDeviceIdBuilder(builder));
        }

        return builder;
    }
}

/// <summary>
/// The first non-empty value of one WMI property; null when WMI has none.
/// </summary>
internal sealed class WmiComponent(string className, string propertyName) : IDeviceIdComponent
{
    public string GetValue()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher($"SELECT {propertyName} FROM {className}");
            using var results = searcher.Get();
            foreach (var result in results)
            {
                using (result)
                {
                    var value = result[propertyName]?.ToString()?.Trim();
                    if (!string.IsNullOrEmpty(value))
                    {
                        return value;
                    }
                }
            }
        }
        catch (ManagementException)
        {
        }

        return null;
    }
}
