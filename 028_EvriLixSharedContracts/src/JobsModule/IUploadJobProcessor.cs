/*
 * Processes one add-node request into a RemoteNodeResult, with a cancellation token.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.JobsModule;

public interface IUploadJobProcessor
{
    Task<RemoteNodeResult> ProcessRequest(AddNodeRequest request, CancellationToken ct);
}
