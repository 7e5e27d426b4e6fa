using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// Unrecoverable platform specific error occurred in RalveRia, e.g. Windows platform error
/// </summary>
/// <param name="message">Platform exception message</param>
/// <param name="isCancellation">isCancellation is indicating that operation is being cancelled</param>
public class PlatformException(string message, bool? isCancellation = null)
    : RalveRiaException(message, RalveRiaErrorCode.PlatformError)
{
    // RalveRia sets this constant to query if the exception is a cancellation
    protected const string CANCELLED_PREFIX = "[CANCELLED] ";

    /// <summary>
    /// An explicit flag wins; otherwise the prefix decides, so "[CANCELLED] x" gives true and "x"
    /// gives false.
    /// </summary>
    public bool IsCancellation { get; } = isCancellation ?? message.StartsWith(CANCELLED_PREFIX);
}
