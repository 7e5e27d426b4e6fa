/*
 * Contract that turns one file operation request, seen alongside the whole batch, into an array of
 * jobs.
 */
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Contracts;

internal interface IFileOperationRequestHandler
{
    Task<Job[]> CreateJobs(FileOperationRequest request, FileOperationRequest[] allRequests);
}
