/*
 * Reports the start, success and failure of a Locker Diriv fix as separate actions. It implements
 * only IDirivEventsService, not the IPC service interfaces used by the other topic services.
 */
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Topics.Diriv;
using System.Threading.Tasks;

#pragma warning disable CS1591

namespace EvriLix.Analytics.Services.Topics.Diriv
{
	public class DirivEventsService : IDirivEventsService
	{
		public Task LockerDirivFixFail()
		{
			// Failure is reported with the plain DirivService action, while start and success have
			// their own named actions.
			AnalyticsTriggers
				.FireEvent(AnalyticsCategory.Locker, AnalyticsAction.DirivService);

			return Task.CompletedTask;
		}

		public Task LockerDirivFixStart()
		{
			AnalyticsTriggers
				.FireEvent(AnalyticsCategory.Locker, AnalyticsAction.DirivServiceStart);

			return Task.CompletedTask;
		}

		public Task LockerDirivFixSuccess()
		{
			AnalyticsTriggers
				.FireEvent(AnalyticsCategory.Locker, AnalyticsAction.DirivServiceSuccess);

			return Task.CompletedTask;
		}
	}
}
