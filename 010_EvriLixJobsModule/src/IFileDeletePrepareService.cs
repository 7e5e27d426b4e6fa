/*
 * Declares preparation of a delete job that returns either the job or an exception.
 */
using EvriLix.Shared.Data;
using OneOf;

#nullable enable

namespace EvriLix.JobsModule;

internal interface IFileDeletePrepareService
{
	OneOf<DeleteJobV4, Exception> PrepareDeleteJob(DeleteNodeRequest request, CancellationToken ct);
}
