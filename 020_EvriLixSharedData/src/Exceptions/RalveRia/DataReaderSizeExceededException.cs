using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// Thrown when Stream size exceeds specified limit.
/// </summary>
public class DataReaderSizeExceededException(string message)
    : RalveRiaException(message, RalveRiaErrorCode.DataReaderSizeExceeded);
