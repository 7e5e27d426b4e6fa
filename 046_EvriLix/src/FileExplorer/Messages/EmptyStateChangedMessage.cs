/*
 * Has no members, so only its type carries meaning.
 */
namespace EvriLix.FileExplorer.Messages
{
    public class EmptyStateChangedMessage
    {
    }
}
