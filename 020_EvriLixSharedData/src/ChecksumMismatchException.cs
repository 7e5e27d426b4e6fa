namespace EvriLix.Shared.Data;

public class ChecksumMismatchException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia ChecksumMismatch error code.
    /// </summary>
    public ChecksumMismatchException(string message)
        : base(message, RalveRiaErrorCode.ChecksumMismatch) { }
}
