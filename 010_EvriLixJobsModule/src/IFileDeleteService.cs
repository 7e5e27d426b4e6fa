/*
 * Declares async execution of one prepared DeleteJobV4.
 */
#nullable enable

namespace EvriLix.JobsModule;

internal interface IFileDeleteService
{
	Task Delete(DeleteJobV4 deleteJob);
}
