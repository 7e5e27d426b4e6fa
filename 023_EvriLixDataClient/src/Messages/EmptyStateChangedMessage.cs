/*
 * Carries no state of its own; the type is the signal.
 */
namespace EvriLix.Data.Client.Messages
{
    public class EmptyStateChangedMessage
    {
        public EmptyStateChangedMessage()
        {
        }
    }
}
