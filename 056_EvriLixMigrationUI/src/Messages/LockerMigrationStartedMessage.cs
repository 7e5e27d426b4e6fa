/*
 * Empty message that marks the start of a locker migration run.
 */
namespace EvriLix.MigrationUI.Messages;

public class LockerMigrationStartedMessage
{
}
