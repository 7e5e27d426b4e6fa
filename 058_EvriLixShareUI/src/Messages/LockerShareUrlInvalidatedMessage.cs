/*
 * Message with no payload; its type alone is the signal.
 */
namespace EvriLix.ShareUI.Messages;

public class LockerShareUrlInvalidatedMessage
{
}
