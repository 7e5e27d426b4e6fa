namespace EvriLix.Shared.Data;

public class LostJournalAccessException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia LostJournalAccess error code.
    /// </summary>
    public LostJournalAccessException(string message)
        : base(message, RalveRiaErrorCode.LostJournalAccess) { }
}
