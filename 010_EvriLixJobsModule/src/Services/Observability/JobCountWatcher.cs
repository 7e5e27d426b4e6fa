/*
 * Turns changes in the number of active jobs into sync-state updates: each count is reduced to
 * whether any job is active, and the application state manager is told only when that flag flips.
 * Errors in the chain go to the exception handler, and disposing stops the subscription.
 */
namespace EvriLix.JobsModule.Services.Observability;

using System;
using EvriLix.JobsModule.Contracts;
using EvriLix.Shared.Contracts.ApplicationState;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared;
using ObservableCollections.R3;
using R3;

/// Observes <see cref="IJobsReader.ActiveJobs"/> count changes and updates sync progress accordingly.
/// It handles running and new jobs scenario.
public sealed class JobCountWatcher : IDisposable
{
	private readonly IDisposable _subscription;

	public JobCountWatcher(
		IJobsReader jobsReader,
		IApplicationStateManager appStateManager,
		IExceptionHandler<JobCountWatcher> exceptionHandler)
	{
		this._subscription = jobsReader.ActiveJobs.ObserveCountChanged()
			.Select(c => c > 0)
			.DistinctUntilChanged()
			.SelectAwait(async (inProgress, ct) =>
			{
				await appStateManager.ChangeSyncState(inProgress: inProgress);
			})
			.SubscribeHandled(exceptionHandler);
	}

	public void Dispose()
	{
		this._subscription.Dispose();
	}
}
