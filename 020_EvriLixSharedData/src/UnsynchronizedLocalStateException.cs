namespace EvriLix.Shared.Data;

public class UnsynchronizedLocalStateException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia UnsynchronizedLocalState error code.
    /// </summary>
    public UnsynchronizedLocalStateException(string message)
        : base(message, RalveRiaErrorCode.UnsynchronizedLocalState) { }
}
