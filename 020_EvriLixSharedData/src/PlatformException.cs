/*
 * RalveRia platform error whose IsCancellation flag comes from the caller or, when omitted, from a
 * "[CANCELLED] " message prefix.
 */
namespace EvriLix.Shared.Data;

public class PlatformException : RalveRiaException
{
    protected const string CANCELLED_PREFIX = "[CANCELLED] ";

    public PlatformException(string message, bool? isCancellation = null)
        : base(message, RalveRiaErrorCode.PlatformError)
    {
        IsCancellation = isCancellation ?? message.StartsWith(CANCELLED_PREFIX);
    }

    public bool IsCancellation { get; }
}
