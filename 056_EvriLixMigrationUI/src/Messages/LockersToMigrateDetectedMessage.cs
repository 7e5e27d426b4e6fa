/*
 * Empty signal published after the set of lockers to migrate is replaced.
 */
namespace EvriLix.MigrationUI.Messages
{
    public class LockersToMigrateDetectedMessage
    {
    }
}
