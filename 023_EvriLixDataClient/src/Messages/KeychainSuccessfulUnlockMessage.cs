/*
 * No payload; receivers react to this message type alone.
 */
namespace EvriLix.Data.Client.Messages
{
    public class KeychainSuccessfulUnlockMessage
    {
        public KeychainSuccessfulUnlockMessage()
        {
        }
    }
}
