/*
 * Message that carries an overall migration progress value to subscribers.
 */
namespace EvriLix.MigrationUI.Messages
{
    public class LockerMigrationProgressChangedMessage
    {
        public double Progress { get; set; }
    }
}
