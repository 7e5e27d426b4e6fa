/*
 * Empty message; its arrival is the entire instruction to receivers.
 */
namespace EvriLix.Data.Client.Messages
{
    public class InitResetRecoveryKeyMessage
    {
        public InitResetRecoveryKeyMessage()
        {
        }
    }
}
