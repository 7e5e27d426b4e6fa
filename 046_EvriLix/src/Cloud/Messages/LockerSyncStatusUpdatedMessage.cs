/*
 * Event message carrying the path of a locker whose sync status changed.
 */
namespace EvriLix.Cloud.Messages;

public class LockerSyncStatusUpdatedMessage
{
    public string Path { get; }

    public LockerSyncStatusUpdatedMessage(string lockerPath)
    {
        Path = lockerPath;
    }
}
