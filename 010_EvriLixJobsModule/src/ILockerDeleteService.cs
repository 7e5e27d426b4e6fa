/*
 * Declares async deletion of a locker for a given job.
 */
#nullable enable

namespace EvriLix.JobsModule;

internal interface ILockerDeleteService
{
	Task DeleteLocker(Job job);
}
