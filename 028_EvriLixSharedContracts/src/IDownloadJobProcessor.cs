/*
 * Processes one download request asynchronously into a DownloadResult, honouring a cancellation
 * token.
 */
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IDownloadJobProcessor
{
    Task<DownloadResult> ProcessRequest(DownloadRequest request, CancellationToken ct);
}
