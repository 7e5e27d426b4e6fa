namespace EvriLix.Shared.Data;

public class JournalBusyException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia JournalBusy error code.
    /// </summary>
    public JournalBusyException(string message)
        : base(message, RalveRiaErrorCode.JournalBusy) { }
}
