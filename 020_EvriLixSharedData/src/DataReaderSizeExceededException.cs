namespace EvriLix.Shared.Data;

public class DataReaderSizeExceededException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia DataReaderSizeExceeded error code.
    /// </summary>
    public DataReaderSizeExceededException(string message)
        : base(message, RalveRiaErrorCode.DataReaderSizeExceeded) { }
}
