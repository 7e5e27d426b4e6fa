using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// Thrown when the a timeout occurr while waiting for the journal access in the Busy state.
/// </summary>
public class JournalBusyException(string message) : RalveRiaException(message, RalveRiaErrorCode.JournalBusy);
