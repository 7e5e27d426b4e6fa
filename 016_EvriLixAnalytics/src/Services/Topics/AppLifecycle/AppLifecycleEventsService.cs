/*
 * Reports app opening and quitting as Locker events. The label is a bool string telling whether
 * the main app, rather than the system tray, was involved.
 */
using Autofac;
using Melranex.Communication.Ipc.Annotations;
using Melranex.Communication.Ipc.AutoFac;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Topics.AppLifecycle;
using EvriLix.Data.Enums;
using System.Threading.Tasks;

#pragma warning disable CS1591

namespace EvriLix.Analytics.Services.Topics.AppLifecycle
{
	public class AppLifecycleEventsService :
		IGrpcService<IAppLifecycleEventsService>,
		IGrpcServiceBuilder,
		IAppLifecycleEventsService
	{
		public Task ApplicationCloseSysTray()
		{
			ApplicationClose(false);

			return Task.CompletedTask;
		}

		public Task ApplicationCloseClient()
		{
			ApplicationClose(true);

			return Task.CompletedTask;
		}

		public Task OpenApp(LockerSource lockerSource)
		{
			// Any source other than SystrayMenu counts as the main app, so bool.ToString gives the
			// label "True" for those sources and "False" for the tray menu.
			var isMainApp = lockerSource != LockerSource.SystrayMenu;

			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.Locker,
				AnalyticsAction.OpenApp,
				isMainApp.ToString());

			return Task.CompletedTask;
		}

		private void ApplicationClose(bool isMainApp, bool isImmediatelyRun = true)
		{
			// Both public close methods keep the default isImmediatelyRun, so the value is always
			// 1 here; for example, closing from the tray sends label "False" with value 1.
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.Locker,
				AnalyticsAction.QuitApp,
				isMainApp.ToString(),
				isImmediatelyRun ? 1UL : 0UL);
		}
	}
}
