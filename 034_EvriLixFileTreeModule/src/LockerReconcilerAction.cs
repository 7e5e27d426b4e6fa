/*
 * Outcomes a locker reconciler handler can report, ranging from None through Error.
 */
namespace EvriLix.FileTreeModule;

internal enum LockerReconcilerAction
{
    None,
    NewLocker,
    LockerLocalRename,
    LockerRemoteRename,
    LockerRemoteDelete,
    LockerAbandoned,
    LockerIgnored,
    Error
}
