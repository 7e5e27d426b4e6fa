/*
 * Declares async handling of an array of conflicting rename jobs.
 */
using EvriLix.Shared.Data;

#nullable enable

namespace EvriLix.JobsModule;

internal interface IConflictingRenameJobService
{
	Task HandleConflictingRenameJobs(RenameJob[] renameJobs);
}
