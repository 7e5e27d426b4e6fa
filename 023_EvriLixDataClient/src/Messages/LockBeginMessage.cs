/*
 * Declares no members; the type alone is the message.
 */
namespace EvriLix.Data.Client.Messages;

public class LockBeginMessage
{
}
