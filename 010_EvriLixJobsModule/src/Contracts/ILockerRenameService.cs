/*
 * Renames a locker given a general Job, completing asynchronously.
 */
using EvriLix.JobsModule.Models.Jobs;

namespace EvriLix.JobsModule.Contracts;

internal interface ILockerRenameService
{
    Task RenameLocker(Job job);
}
