/*
 * Message carrying the outcome of a locker migration as a settable success flag.
 */
namespace EvriLix.Data.Client.Messages
{
    public class LockerMigrationFinishedMessage
    {
        public LockerMigrationFinishedMessage(bool success)
        {
            Success = success;
        }

        public bool Success { get; set; }
    }
}
