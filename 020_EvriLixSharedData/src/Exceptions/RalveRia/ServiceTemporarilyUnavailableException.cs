using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// Requested service is temporarily unavailable.
/// </summary>
public class ServiceTemporarilyUnavailableException(string message)
    : RalveRiaException(message, RalveRiaErrorCode.ServiceTemporarilyUnavailable);
