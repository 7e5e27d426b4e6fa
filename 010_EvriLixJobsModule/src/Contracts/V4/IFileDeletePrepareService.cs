/*
 * Turns a delete request into a DeleteJobV4 synchronously, reporting failure as an Exception value
 * in a OneOf.
 */
using EvriLix.JobsModule.Models.Jobs.V4;
using EvriLix.Shared.Data;
using OneOf;

namespace EvriLix.JobsModule.Contracts.V4;

internal interface IFileDeletePrepareService
{
    OneOf<DeleteJobV4, Exception> PrepareDeleteJob(DeleteNodeRequest request, CancellationToken ct);
}
