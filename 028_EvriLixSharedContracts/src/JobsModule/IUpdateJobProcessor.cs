/*
 * Processes one update-node request into a RemoteNodeResult, with a cancellation token.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.JobsModule;

public interface IUpdateJobProcessor
{
    Task<RemoteNodeResult> ProcessRequest(UpdateNodeRequest request, CancellationToken ct);
}
