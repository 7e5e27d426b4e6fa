/*
 * Completion message without payload; its type identity is the signal.
 */
namespace EvriLix.Data.Client.Messages
{
    public class LockerDeletionFinished
    {
        public LockerDeletionFinished()
        {
        }
    }
}
