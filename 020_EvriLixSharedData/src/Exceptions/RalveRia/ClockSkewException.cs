using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// Thrown when device time has been tampered with.
/// </summary>
public class ClockSkewException(string message) : RalveRiaException(message, RalveRiaErrorCode.ClockSkew);
