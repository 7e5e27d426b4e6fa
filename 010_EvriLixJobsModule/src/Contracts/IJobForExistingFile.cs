/*
 * Describes a job tied to an existing file. Usn alone stays settable after construction.
 */
namespace EvriLix.JobsModule.Contracts;

public interface IJobForExistingFile
{
    Guid FileId { get; init; }
    Guid LockerId { get; init; }
    string Path { get; init; }
    long ModTime { get; init; }
    bool IsFile { get; init; }
    long Usn { get; set; }
}
