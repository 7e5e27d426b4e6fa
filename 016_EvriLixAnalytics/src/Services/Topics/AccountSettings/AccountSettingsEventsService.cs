/*
 * Turns account settings toggles received over the IPC service interfaces into analytics events.
 * Every method fires one event in the ManageSettings category: the action names the setting and
 * the label is On or Off. Each setting is therefore a pair of methods that differ only in label,
 * and only auto lock also sends a numeric value. Every method fires its event synchronously and
 * returns an already completed task, so a caller that awaits it waits on nothing further.
 */
using Autofac;
using Melranex.Communication.Ipc.Annotations;
using Melranex.Communication.Ipc.AutoFac;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Topics.AccountSettings;
using System.Threading.Tasks;

#pragma warning disable CS1591

namespace EvriLix.Analytics.Services.Topics.AccountSettings
{
	public class AccountSettingsEventsService :
		IGrpcService<IAccountSettingsEventsService>,
		IGrpcServiceBuilder,
		IAccountSettingsEventsService
	{
		// Auto lock
		public Task AutoLockEnabled(ulong timeout)
		{
			// The timeout goes out as the event value; for example, a timeout of 300 is reported
			// as On with value 300, in whatever unit the caller uses.
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.ManageSettings,
				AnalyticsAction.AutoLockAction,
				AnalyticsLabel.On,
				timeout);

			return Task.CompletedTask;
		}

		public Task AutoLockDisabled()
		{
			// Disabling sends 0UL as the value, so an Enabled call with a timeout of 0 differs
			// from this event only by its label.
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.ManageSettings,
				AnalyticsAction.AutoLockAction,
				AnalyticsLabel.Off,
				0UL);

			return Task.CompletedTask;
		}

		// Analytics
		public Task AnonymousDataEnabled()
		{
			// Toggles without a value use the FireEvent overload that takes only category, action
			// and label.
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.ManageSettings,
				AnalyticsAction.AnonymousData,
				AnalyticsLabel.On);

			return Task.CompletedTask;
		}

		public Task AnonymousDataDisabled()
		{
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.ManageSettings,
				AnalyticsAction.AnonymousData,
				AnalyticsLabel.Off);

			return Task.CompletedTask;
		}

		// Biometrics
		public Task UseBiometricsEnabled()
		{
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.ManageSettings,
				AnalyticsAction.UseBiometrics,
				AnalyticsLabel.On);

			return Task.CompletedTask;
		}

		public Task UseBiometricsDisabled()
		{
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.ManageSettings,
				AnalyticsAction.UseBiometrics,
				AnalyticsLabel.Off);

			return Task.CompletedTask;
		}

		// Auto start client.
		public Task AutoStartClientEnabled()
		{
			// Auto start is recorded under the LaunchAppOnStartup action.
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.ManageSettings,
				AnalyticsAction.LaunchAppOnStartup,
				AnalyticsLabel.On);

			return Task.CompletedTask;
		}

		public Task AutoStartClientDisabled()
		{
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.ManageSettings,
				AnalyticsAction.LaunchAppOnStartup,
				AnalyticsLabel.Off);

			return Task.CompletedTask;
		}

		// Auto start evrilix client mini.
		public Task LaunchAppMinimizedEnabled()
		{
			// Starting minimized is recorded under the LaunchMinimizedApp action.
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.ManageSettings,
				AnalyticsAction.LaunchMinimizedApp,
				AnalyticsLabel.On);

			return Task.CompletedTask;
		}

		public Task LaunchAppMinimizedDisabled()
		{
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.ManageSettings,
				AnalyticsAction.LaunchMinimizedApp,
				AnalyticsLabel.Off);

			return Task.CompletedTask;
		}

		// Local.
		public Task DownloadOnDoubleClickEnabled()
		{
			// Download on double click uses its own action with the usual On label.
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.ManageSettings,
				AnalyticsAction.DownloadOnDoubleClick,
				AnalyticsLabel.On);

			return Task.CompletedTask;
		}

		public Task DownloadOnDoubleClickDisabled()
		{
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.ManageSettings,
				AnalyticsAction.DownloadOnDoubleClick,
				AnalyticsLabel.Off);

			return Task.CompletedTask;
		}

		// MFA.
		public Task UseMfaEnabled()
		{
			// MFA is recorded under the UseMFA action.
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.ManageSettings,
				AnalyticsAction.UseMFA,
				AnalyticsLabel.On);

			return Task.CompletedTask;
		}

		public Task UseMfaDisabled()
		{
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.ManageSettings,
				AnalyticsAction.UseMFA,
				AnalyticsLabel.Off);

			return Task.CompletedTask;
		}
	}
}
