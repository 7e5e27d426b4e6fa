
namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// The device has already been registered for the user.
/// </summary>
public class DeviceAlreadyRegisteredException(string message)
    : RalveRiaException(message, RalveRiaErrorCode.DeviceAlreadyRegistered);
