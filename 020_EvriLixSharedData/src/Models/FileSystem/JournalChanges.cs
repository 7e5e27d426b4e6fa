namespace EvriLix.Shared.Data.Models.FileSystem;

/// <summary>
/// Describes a collection of changes as read from a file system journal.
/// </summary>
/// <param name="Changes">An array of changes.</param>
/// <param name="JournalStillExists">
/// Determined whether the journal this collection was captured on still exists in the file system.
/// </param>
/// <param name="HasAllEntries">
/// Determines whether all entries in the watched journal were read or just the fraction that fit the request.
/// </param>
public record JournalChanges
{
    /// <summary>
    /// Held in the order the journal returned them, and later entries may refer to items changed by
    /// earlier ones.
    /// </summary>
    public required JournalChange[] Changes;
    /// <summary>
    /// When false, USNs recorded against the old journal no longer apply and positions taken from
    /// it should not be reused.
    /// </summary>
    public required bool JournalStillExists;
    public required bool HasAllEntries;
}
