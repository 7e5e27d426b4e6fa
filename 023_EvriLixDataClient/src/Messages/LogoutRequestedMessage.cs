/*
 * Request with no data, created by its empty constructor.
 */
namespace EvriLix.Data.Client.Messages
{
    public class LogoutRequestedMessage
    {
        public LogoutRequestedMessage()
        {
        }
    }
}
