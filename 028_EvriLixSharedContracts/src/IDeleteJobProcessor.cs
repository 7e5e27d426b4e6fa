/*
 * Processes one delete-node request asynchronously and returns its result, honouring a
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IDeleteJobProcessor
{
    Task<DeleteNodeResult> ProcessRequest(DeleteNodeRequest request, CancellationToken ct);
}
