namespace EvriLix.FileTreeModule.Models;

/// <summary>
/// Defines all actions that can occur during the reconciliation phase.
/// </summary>
/// <remarks>Reconciliation pertains to the sequence of a file is parsed in their respective reconciliation action</remarks>
internal enum ReconcilerAction
{
    /// <summary>
    /// None is the default value, so an unset action never matches a real action.
    /// </summary>
    None = 0,
    ChangedLocally,
    ChangedRemotely,
    Remove,
    Rename,
    ChangedAndRenamed,
    New,
    Conflict,
    Ignore,
    Outdated,
    NameCollisionWithUntracked,
    NameCollisionWithAbandoned,
    AbandonedModified,
    Error
}
