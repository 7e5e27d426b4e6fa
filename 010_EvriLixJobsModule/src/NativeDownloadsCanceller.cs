/*
 * Listens for cancellation requests keyed by path and cancels the matching in-progress download
 * job in the download job pool; requests for paths with no running job are only logged.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;

namespace EvriLix.JobsModule;

internal class NativeDownloadsCanceller
{
    private readonly IJobPool<DownloadJob> _downloadJobPool;
    private readonly ILogger<NativeDownloadsCanceller> _logger;

    public NativeDownloadsCanceller(IJobPool<DownloadJob> downloadJobPool, ICancelFetchDataObservableSource cancellationsSource, ILogger<NativeDownloadsCanceller> logger, IExceptionHandler<NativeDownloadsCanceller> exceptionHandler)
    {
        _downloadJobPool = downloadJobPool;
        _logger = logger;

        cancellationsSource.CancellationRequestsObservable
            .SelectAwait(Cancel)
            .SubscribeHandled(exceptionHandler);
    }

    private async ValueTask Cancel(string path, CancellationToken cancellationToken)
    {
        // Only jobs currently present in JobsInProgress can be cancelled; a path missing from that
        // map is treated as not running.
        if (!_downloadJobPool.JobsInProgress.TryGetValue(path, out DownloadJob? job))
        {
            _logger.LogInformation("Cancellation was requested for the download job but it was not running.");
            return;
        }

        await job.Cancel();
    }
}
