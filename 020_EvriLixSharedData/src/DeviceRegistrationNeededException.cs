namespace EvriLix.Shared.Data;

public class DeviceRegistrationNeededException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia DeviceRegistrationNeeded error code.
    /// </summary>
    public DeviceRegistrationNeededException(string message)
        : base(message, RalveRiaErrorCode.DeviceRegistrationNeeded) { }
}
