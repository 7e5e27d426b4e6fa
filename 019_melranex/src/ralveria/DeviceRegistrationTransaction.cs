using System.Threading.Tasks;

namespace ralveria
{
/// <summary>
/// The core's registration of this device, resolving to the device key.
/// </summary>
public abstract class DeviceRegistrationTransaction
{
    public abstract Task<Result<DeviceRegistrationResult>> Result();
    public abstract void Cancel();
    public abstract void AttachProgressListener(ProgressListener listener);
}
}
