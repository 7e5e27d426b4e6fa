/*
 * Empty notification-panel message; only its type is meaningful.
 */
namespace EvriLix.Data.Client.Messages
{
    public class NotificationsPanelClosedMessage
    {
        public NotificationsPanelClosedMessage()
        {
        }
    }
}
