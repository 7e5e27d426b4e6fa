/*
 * Watches the failed-jobs collection for newly added entries. When an added failure is an
 * UnauthorizedException, it asks the token renew service to renew the token, at most once per
 * minute. Entries are handled one at a time in arrival order, and Dispose ends the subscription.
 */
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;
using ObservableCollections;

namespace EvriLix.JobsModule;

public sealed class FailedJobsWatcher : IDisposable
{
	private readonly ITimeProvidersSource _timeProvidersSource;
	private readonly ITokenRenewService _tokenRenewService;
	private readonly IDisposable _subscription;
	private DateTimeOffset _lastRefreshDate = DateTimeOffset.MinValue;

	public FailedJobsWatcher(
		ITimeProvidersSource timeProvidersSource,
		IJobsReader jobsReader,
		IExceptionHandler<FailedJobsWatcher> exceptionHandler,
		ITokenRenewService tokenRenewService)
	{
		_timeProvidersSource = timeProvidersSource;
		_tokenRenewService = tokenRenewService;

		_subscription = jobsReader.FailedJobs
			.ObserveAdd()
			.SelectAwait(async (@event, ct) =>
			{
				await HandleFailure(@event.Value.Item2, ct);
			}, AwaitOperation.Sequential)
			.SubscribeHandled(exceptionHandler);
	}

	private async ValueTask HandleFailure(JobInfo jobInfo, CancellationToken ct)
	{
		if (jobInfo.Failure is not UnauthorizedException)
		{
			return;
		}

		// With the last renewal at time t, a failure at t+30s compares t >= t-30s and is skipped,
		// while one at t+70s renews; the MinValue start lets the first one through.
		if (_lastRefreshDate >= _timeProvidersSource.Default.GetUtcNow() - TimeSpan.FromMinutes(1))
		{
			return;
		}

		_lastRefreshDate = _timeProvidersSource.Default.GetUtcNow();
		await _tokenRenewService.TryRenewToken(ct);
	}

	public void Dispose()
	{
		_subscription.Dispose();
	}
}
