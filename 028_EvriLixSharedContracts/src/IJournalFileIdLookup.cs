using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// A helper service responsible for altering journal query results to replace USNs with file IDs.
/// </summary>
public interface IJournalFileIdLookup
{
    /// <summary>
    /// Lists files created under the parent since fromUsn, each pairing a USN with its file ID.
    /// </summary>
    IEnumerable<(Usn usn, FileId fileId)> GetCreatedFileIds(Usn fromUsn, FileId parentFileId);
}
