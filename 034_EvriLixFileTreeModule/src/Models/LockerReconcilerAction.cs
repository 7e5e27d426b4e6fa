namespace EvriLix.FileTreeModule.Models;

/// <summary>
/// Defines all actions that can occur during the reconciliation phase for Lockers.
/// </summary>
/// <remarks>Reconciliation pertains to the sequence of a file is parsed in their respective reconciliation action</remarks>
internal enum LockerReconcilerAction
{
    /// <summary>
    /// None is the default value, so an unset action never matches a real action.
    /// </summary>
    None = 0,
    NewLocker,
    LockerLocalRename,
    LockerRemoteRename,
    LockerRemoteDelete,
    LockerAbandoned,
    LockerIgnored,
    Error
}
