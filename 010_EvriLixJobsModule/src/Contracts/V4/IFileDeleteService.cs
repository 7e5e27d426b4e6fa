/*
 * Carries out a prepared DeleteJobV4 asynchronously, returning no result.
 */
using EvriLix.JobsModule.Models.Jobs.V4;

namespace EvriLix.JobsModule.Contracts.V4;

internal interface IFileDeleteService
{
    Task Delete(DeleteJobV4 deleteJob);
}
