namespace EvriLix.Shared.Data.Models.CloudFilter;

/// <summary>
/// One change-journal entry, reduced to the sequence number, reason bits and the two file ids the
/// sync code needs.
/// </summary>
public class UsnRecord
{
    /// <summary>
    /// The update sequence number (USN) that was recorded for the change.
    /// </summary>
    public required long Usn { get; init; }

    /// <summary>
    /// The reason for the update.
    /// </summary>
    public required uint Reason { get; init; }

    /// <summary>
    /// The file ID of the file that was modified.
    /// </summary>
    public required FileSystem.FileId FileId { get; init; }

    /// <summary>
    /// The file ID of the parent directory of the file that was modified.
    /// </summary>
    public required FileSystem.FileId ParentFileId { get; init; }
}
