/*
 * Traces journal changes for a FileId from a given Usn; ForgetChanges drops the changes it has
 * remembered.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.FileSystem;

public interface IJournalEntriesTracer
{
    JournalChanges TraceChanges(FileId fileId, Usn usn);

    void ForgetChanges();
}
