/*
 * Declares async renaming of a locker for a given job.
 */
#nullable enable

namespace EvriLix.JobsModule;

internal interface ILockerRenameService
{
	Task RenameLocker(Job job);
}
