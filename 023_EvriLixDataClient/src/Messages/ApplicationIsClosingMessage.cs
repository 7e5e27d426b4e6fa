/*
 * Empty message type; receiving it is the whole signal, with no payload.
 */
namespace EvriLix.Data.Client.Messages
{
    public class ApplicationIsClosingMessage
    {
        public ApplicationIsClosingMessage()
        {
        }
    }
}
