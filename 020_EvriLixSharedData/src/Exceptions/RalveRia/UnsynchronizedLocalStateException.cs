using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// The item was renamed on device, we tried to fetch remote changes but we weren't successful.
/// </summary>
public class UnsynchronizedLocalStateException(string message)
    : RalveRiaException(message, RalveRiaErrorCode.UnsynchronizedLocalState);
