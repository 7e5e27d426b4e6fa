using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// RalveRia operation timed out. Refetch all the data and try again.
/// </summary>
public class RalveRiaTimeoutException(string message) : RalveRiaException(message, RalveRiaErrorCode.Timeout);
