using EvriLix.Shared.Data;
namespace EvriLix.SyncEngine;

/// <summary>
/// Access to a journal.
/// </summary>
/// <param name="JournalId">The ID of the journal.</param>
/// <param name="Permissions">Permissions for files in the journal.</param>
internal readonly record struct JournalAccess(Guid JournalId, Permissions Permissions);
