using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// Device is offline and operation can't be performed.
/// This one should _never_ be thrown by RalveRia.
/// </summary>
public class ConnectivityRequiredException(string message)
    : RalveRiaException(message, RalveRiaErrorCode.ConnectivityRequired);
