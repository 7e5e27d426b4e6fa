/*
 * Processes one delete-node request into a DeleteNodeResult, with a cancellation token.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.JobsModule;

public interface IDeleteJobProcessor
{
    Task<DeleteNodeResult> ProcessRequest(DeleteNodeRequest request, CancellationToken ct);
}
