using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// The user can not be authenticated (yet).
/// </summary>
public class UnauthorizedException(string message) : RalveRiaException(message, RalveRiaErrorCode.Unauthorized);
