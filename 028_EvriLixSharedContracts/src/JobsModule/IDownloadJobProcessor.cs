/*
 * Processes one download request into a DownloadResult, with a cancellation token.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.JobsModule;

public interface IDownloadJobProcessor
{
    Task<DownloadResult> ProcessRequest(DownloadRequest request, CancellationToken ct);
}
