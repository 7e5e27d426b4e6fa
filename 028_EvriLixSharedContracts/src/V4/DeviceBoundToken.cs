/*
 * Pairs an access token string with a DeviceIdentifier in an immutable object; Create, the only
 * way to build one, stores both values as given.
 */
using EvriLix.Shared.Contracts.V4;

namespace EvriLix.Shared.Contracts.V4;

/// <summary>
/// An access token bound to a specific device.
/// </summary>
public sealed class DeviceBoundToken
{
    public string Value { get; }
    public DeviceIdentifier DeviceId { get; }

    private DeviceBoundToken(string accessToken, DeviceIdentifier deviceId)
    {
        Value = accessToken;
        DeviceId = deviceId;
    }

    public static DeviceBoundToken Create(string accessToken, DeviceIdentifier deviceId)
    {
        return new DeviceBoundToken(accessToken, deviceId);
    }
}
