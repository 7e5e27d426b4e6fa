using System;

namespace ralveria
{
/// <summary>
/// What registering this device gives: its device key.
/// </summary>
[Serializable]
public class DeviceRegistrationResult
{
    private byte[] _deviceKey;
    public byte[] DeviceKey
    {
        get
        {
            return this._deviceKey;
        }
    }
    public DeviceRegistrationResult(byte[] deviceKey)
    {
        this._deviceKey = deviceKey;
    }
    public override string ToString()
    {
        return string.Format("DeviceRegistrationResult {{DeviceKey{0}}}", this._deviceKey);
    }
}
}
