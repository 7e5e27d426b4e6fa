/*
 * Empty signal message; receivers use only its type.
 */
namespace EvriLix.Data.Client.Messages
{
    public class ReturnToLastScreenMessage
    {
        public ReturnToLastScreenMessage()
        {
        }
    }
}
