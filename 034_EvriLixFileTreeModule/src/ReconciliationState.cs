/*
 * State shared by one reconciliation pass: locally existing file ids, created directory paths and
 * two settable counters.
 */
namespace EvriLix.FileTreeModule;

public class ReconciliationState
{
    public required HashSet<Guid> LocallyExistingFileIds { get; init; }

    public HashSet<string> CreatedDirectories { get; } = [];

    public int DehydratedWithoutContent { get; set; }

    public int WithoutContentSetForReupload { get; set; }
}
