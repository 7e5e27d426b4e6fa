/*
 * Watches jobs added to the failed-jobs collection and renews the token when a failure is an
 * UnauthorizedException. Renewal runs at most once per minute.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using ObservableCollections;
using R3;

namespace EvriLix.JobsModule.Services.V4.Watchers;

public sealed class FailedJobsWatcher : IDisposable
{
    private readonly IDisposable _subscription;

    /// <summary>
    /// MinValue makes the first unauthorized failure always pass the one-minute check.
    /// </summary>
    private DateTimeOffset _lastRefreshDate = DateTimeOffset.MinValue;
    private readonly ITimeProvidersSource _timeProvidersSource;
    private readonly ITokenRenewService _tokenRenewService;

    public FailedJobsWatcher(
        ITimeProvidersSource timeProvidersSource,
        IJobsReader jobsReader,
        IExceptionHandler<FailedJobsWatcher> exceptionHandler,
        ITokenRenewService tokenRenewService)
    {
        _timeProvidersSource = timeProvidersSource;
        _tokenRenewService = tokenRenewService;
        // Only additions are observed; Item2 of the added pair carries the job info.
        _subscription = jobsReader.FailedJobs.ObserveAdd()
            .SelectAwait((@event, ct) => HandleFailure(@event.Value.Item2, ct))
            .SubscribeHandled(exceptionHandler);
    }

    private async ValueTask HandleFailure(
        Shared.Data.Models.Jobs.Models.JobInfo jobInfo,
        CancellationToken ct)
    {
        if (jobInfo.Failure is not UnauthorizedException)
        {
            return;
        }

        // Example: after a renewal at t=0, a failure at t=40s is skipped because 0 >= -20s, while
        // one at t=65s proceeds because 0 < 5s.
        if (_lastRefreshDate >= _timeProvidersSource.Default.GetUtcNow() - TimeSpan.FromMinutes(1))
        {
            return;
        }

        // The time is stored before awaiting the renewal, so failures arriving meanwhile, or after
        // a failed renewal, are throttled too.
        _lastRefreshDate = _timeProvidersSource.Default.GetUtcNow();

        await _tokenRenewService.TryRenewToken(ct);
    }

    public void Dispose()
    {
        _subscription.Dispose();
    }
}
