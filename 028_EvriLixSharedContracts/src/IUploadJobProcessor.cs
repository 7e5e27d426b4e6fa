/*
 * Processes one add-node request asynchronously and returns a RemoteNodeResult; cancellable.
 */
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IUploadJobProcessor
{
    Task<RemoteNodeResult> ProcessRequest(AddNodeRequest request, CancellationToken ct);
}
