/*
 * Payload-free message; the type itself is the signal sent.
 */
namespace EvriLix.Data.Client.Messages
{
    public class TrashBinSelectedMessage
    {
        public TrashBinSelectedMessage()
        {
        }
    }
}
