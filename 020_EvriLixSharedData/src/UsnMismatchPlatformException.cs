/*
 * Platform error always marked as a cancellation, with the cancellation prefix prepended to its
 * message.
 */
namespace EvriLix.Shared.Data;

public class UsnMismatchPlatformException : PlatformException
{
    public UsnMismatchPlatformException(string message) : base(CANCELLED_PREFIX + message, isCancellation: true)
    {
    }
}
