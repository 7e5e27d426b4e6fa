/*
 * Empty message type; subscribers react to its type alone, as it carries no data.
 */
namespace EvriLix.Settings.Messages
{
    public class AcknowledgmentsShowMessage
    {
        public AcknowledgmentsShowMessage()
        {
        }
    }
}
