using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// Thrown when remote data has been outdated by another device. Resolution is needed.
/// </summary>
public class ActionOverwrittenException(string message)
    : RalveRiaException(message, RalveRiaErrorCode.ActionOverwritten);
