/*
 * Contract for asynchronously handling an array of rename jobs together.
 */
using EvriLix.JobsModule.Models.Jobs;

namespace EvriLix.JobsModule.Contracts;

internal interface IConflictingRenameJobService
{
    public Task HandleConflictingRenameJobs(RenameJob[] renameJobs);
}
