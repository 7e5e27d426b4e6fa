using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// Thrown when an instance lost it access to the journal (it has been closed).
/// </summary>
public class LostJournalAccessException(string message)
    : RalveRiaException(message, RalveRiaErrorCode.LostJournalAccess);
