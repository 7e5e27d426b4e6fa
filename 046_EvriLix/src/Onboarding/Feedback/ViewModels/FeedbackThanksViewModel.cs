/*
 * Auto-closes the thank-you step: activation starts the timer, and its first tick after
 * Constants.FeedbackFormThanksAutoCloseDelay raises FormClose with Continue.
 */
using System;
using System.Timers;
using Timer = System.Timers.Timer;
using EvriLix.Data.Defaults;
using EvriLix.Onboarding.Feedback.Enums;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Onboarding.Feedback.ViewModels
{
    [AppScope(Scope.Single, isGlobal: false)]
    public class FeedbackThanksViewModel : ViewModels.Abstract.FeedbackFormBaseViewModel
    {
        private readonly Timer _timer;

        public FeedbackThanksViewModel()
        {
            _timer = new Timer {
                Interval = Constants.FeedbackFormThanksAutoCloseDelay.TotalMilliseconds,
                AutoReset = true,
            };

            _timer.Stop();
            _timer.Elapsed += OnTimerElapsed;
        }

        protected override void OnActivated() => _timer.Start();

        /// <summary>
        /// With no SynchronizingObject set, Elapsed runs on a thread-pool thread, so FormClose
        /// handlers are called off the UI thread. Stopping first makes the repeating timer fire
        /// once per activation.
        /// </summary>
        private void OnTimerElapsed(object o, ElapsedEventArgs e)
        {
            _timer.Stop();
            TryClose(FeedbackFormAction.Continue);
        }
    }
}
