/*
 * Empty class with no fields or members, so only its type carries meaning.
 */
namespace EvriLix.Shell.Messages
{
    public class EnterMpViewActiveMessage
    {
    }
}
