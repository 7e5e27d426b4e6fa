/*
 * Processes one update-node request asynchronously and returns a RemoteNodeResult; cancellable.
 */
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IUpdateJobProcessor
{
    Task<RemoteNodeResult> ProcessRequest(UpdateNodeRequest request, CancellationToken ct);
}
