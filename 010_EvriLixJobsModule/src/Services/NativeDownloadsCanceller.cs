/*
 * Cancels running download jobs when the cancellation source emits a path. The subscription is
 * made in the constructor, so the canceller acts as soon as it is created. Each request looks the
 * path up among the pool's in-progress jobs and awaits that job's Cancel.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared;

namespace EvriLix.JobsModule.Services;

internal class NativeDownloadsCanceller
{
    private readonly IJobPool<DownloadJob> _downloadJobPool;

    private readonly ILogger<NativeDownloadsCanceller> _logger;

    public NativeDownloadsCanceller(
        IJobPool<DownloadJob> downloadJobPool,
        ICancelFetchDataObservableSource cancellationsSource,
        ILogger<NativeDownloadsCanceller> logger,
        IExceptionHandler<NativeDownloadsCanceller> exceptionHandler)
    {
        _downloadJobPool = downloadJobPool;
        _logger = logger;

        cancellationsSource.CancellationRequestsObservable.SelectAwait(Cancel)
            .SubscribeHandled(exceptionHandler);
    }

    private async ValueTask Cancel(string path, CancellationToken cancellationToken)
    {
        // A path with no running job ends here after logging, for example a download that already
        // finished. The path itself is not logged.
        if (!_downloadJobPool.JobsInProgress.TryGetValue(path, out var job))
        {
            _logger.LogInformation(
                "Cancellation was requested for the download job but it was not running.");
            return;
        }

        await job.Cancel();
    }
}
