/*
 * Message carrying whether a locker migration run ended successfully.
 */
namespace EvriLix.MigrationUI.Messages;

public class LockerMigrationFinishedMessage
{
    public bool Success { get; set; }

    public LockerMigrationFinishedMessage(bool success)
    {
        Success = success;
    }
}
