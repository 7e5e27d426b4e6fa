/*
 * Declares async creation of jobs from one request, with the whole batch of requests available.
 */
using EvriLix.Shared.Data;

#nullable enable

namespace EvriLix.JobsModule;

internal interface IFileOperationRequestHandler
{
	Task<Job[]> CreateJobs(FileOperationRequest request, FileOperationRequest[] allRequests);
}
