using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IJournalEntriesTracer
{
    /// <summary>
    /// Collects journal entries in the block of changes for a given file with specific USN.
    /// </summary>
    JournalChanges TraceChanges(FileId fileId, Usn usn);

    /// <summary>
    /// Drops the changes collected so far by TraceChanges.
    /// </summary>
    void ForgetChanges();
}
