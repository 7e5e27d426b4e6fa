
namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// The device has not been registered.
/// </summary>
public class DeviceNotRegisteredException(string message)
    : RalveRiaException(message, RalveRiaErrorCode.DeviceNotRegistered);
