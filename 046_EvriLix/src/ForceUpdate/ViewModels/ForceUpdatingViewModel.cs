/*
 * Watchdog for the updating screen: each activation starts a timer for
 * Constants.ForceUpdaterTimeoutTime and each deactivation stops it. If the timer fires before
 * deactivation, the flow is switched to the Failed screen.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Defaults;
using ForceUpdateScreens = EvriLix.Data.Update.Enums.ForceUpdateScreen;
using EvriLix.ForceUpdate.Messages;
using System.Timers;
using Timer = System.Timers.Timer;
using EvriLix.AnalyticsUI.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.ForceUpdate.ViewModels
{
    [AppScope(Scope.Child, isUiScreen: false, appUsing: AppUsing.CaliburnMicro)]
    public class ForceUpdatingViewModel : ForceUpdateBaseViewModel
    {
        /// <summary>
        /// Created on the first activation and reused on later ones; null until then.
        /// </summary>
        private Timer _updatingTimer;

        public ForceUpdatingViewModel(IEventAggregator eventAggregator, IAnalyticsService analyticsService) : base(eventAggregator, analyticsService)
        {
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            SetCloudTimers();
            return base.OnActivateAsync(cancellationToken);
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Relies on activation having run first, since only SetCloudTimers creates the timer.
            _updatingTimer.Stop();
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        private void SetCloudTimers()
        {
            // Restarting the existing timer avoids attaching a second Elapsed handler on
            // reactivation.
            if (_updatingTimer != null)
            {
                _updatingTimer.Start();
                return;
            }

            _updatingTimer = new Timer(Constants.ForceUpdaterTimeoutTime.TotalMilliseconds);
            _updatingTimer.Elapsed += OnTimerElapsed;
            _updatingTimer.AutoReset = true;
            _updatingTimer.Start();
        }

        private void OnTimerElapsed(object o, ElapsedEventArgs e)
        {
            // Elapsed fires on a thread-pool thread, hence the UI-thread publish; stopping first
            // keeps AutoReset from raising Failed again.
            _updatingTimer.Stop();
            EventAggregator.PublishOnUIThread(new ActivateForceUpdateScreenMessage(ForceUpdateScreens.Failed));
        }
    }
}
