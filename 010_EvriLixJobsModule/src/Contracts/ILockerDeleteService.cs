/*
 * Deletes a locker given a general Job, completing asynchronously.
 */
using EvriLix.JobsModule.Models.Jobs;

namespace EvriLix.JobsModule.Contracts;

internal interface ILockerDeleteService
{
    Task DeleteLocker(Job job);
}
