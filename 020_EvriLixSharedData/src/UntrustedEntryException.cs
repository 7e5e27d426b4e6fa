namespace EvriLix.Shared.Data;

public class UntrustedEntryException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia UntrustedEntry error code.
    /// </summary>
    public UntrustedEntryException(string message)
        : base(message, RalveRiaErrorCode.UntrustedEntry) { }
}
