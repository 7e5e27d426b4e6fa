/*
 * Empty message; subscribers react only to its type arriving.
 */
namespace EvriLix.Data.Client.Messages
{
    public class UnauthenticatedMessage
    {
        public UnauthenticatedMessage()
        {
        }
    }
}
