namespace EvriLix.Shared.Data;

public class QuotaExceededException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia QuotaExceeded error code.
    /// </summary>
    public QuotaExceededException(string message)
        : base(message, RalveRiaErrorCode.QuotaExceeded) { }
}
