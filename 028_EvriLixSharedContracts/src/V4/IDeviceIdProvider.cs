using System;

namespace EvriLix.Shared.Contracts.V4;

/// <summary>
/// Provides the unique device identifier for the current device.
/// </summary>
public interface IDeviceIdProvider
{
    /// <summary>
    /// Gets the unique identifier for the current device.
    /// </summary>
    Guid? DeviceId { get; }
}
