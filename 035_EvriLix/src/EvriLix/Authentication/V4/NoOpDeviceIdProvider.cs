using EvriLix.Shared.Contracts.V4;

// ReSharper disable once CheckNamespace
namespace EvriLix.Authentication.V4;

public class NoOpDeviceIdProvider : IDeviceIdProvider
{
    /// <summary>
    /// Null means no device ID, so callers must handle its absence.
    /// </summary>
    public Guid? DeviceId => null;
}
