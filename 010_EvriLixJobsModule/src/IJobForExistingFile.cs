/*
 * Declares identity and metadata properties for a job about an existing file; every property
 * except Usn is init-only.
 */
#nullable enable

namespace EvriLix.JobsModule;

public interface IJobForExistingFile
{
	Guid FileId { get; init; }
	Guid LockerId { get; init; }
	string Path { get; init; }
	long ModTime { get; init; }
	bool IsFile { get; init; }
	long Usn { get; set; }
}
