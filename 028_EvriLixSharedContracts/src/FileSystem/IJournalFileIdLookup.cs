/*
 * Yields the FileIds created under a parent since a starting Usn, each paired with its own Usn.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.FileSystem;

public interface IJournalFileIdLookup
{
    IEnumerable<(Usn Usn, FileId FileId)> GetCreatedFileIds(Usn fromUsn, FileId parentFileId);
}
