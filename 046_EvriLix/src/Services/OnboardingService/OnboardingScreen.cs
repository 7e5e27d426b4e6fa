/*
 * Screen base with the same onboarding hooks as OnboardingOneActive: tips are checked when the
 * view loads, and a close-popup message is published on deactivation.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using EvriLix.Core.Settings;
using EvriLix.Data.Client.Messages;
using EvriLix.Services.OnboardingService.Contracts;

// ReSharper disable once CheckNamespace

namespace EvriLix.Services.OnboardingService
{
    public class OnboardingScreen : Screen
    {
        private readonly IOnboardingMessageService _onboardingMessageService;
        private readonly IEventAggregator _eventAggregator;

        public OnboardingScreen(IOnboardingMessageService onboardingMessageService, IEventAggregator eventAggregator)
        {
            _onboardingMessageService = onboardingMessageService;
            _eventAggregator = eventAggregator;
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            CheckOnboardingMessages(view);
        }
        
        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            await base.OnDeactivateAsync(close, cancellationToken);
            _eventAggregator.PublishOnUIThread(new CloseActivePopupMessage());
        }

        protected void CheckOnboardingMessages(object view)
        {
            var dispatcher = System.Windows.Application.Current.Dispatcher;
            // Off the UI thread, the method re-enters itself through the dispatcher, so the view
            // lookup and the check both run on the UI thread.
            if (!dispatcher.CheckAccess())
            {
                dispatcher.Invoke(() =>
                {
                    CheckOnboardingMessages(view);
                });
                return;
            }

            // Any view that is not a FrameworkElement, including null, is swapped for GetView; the
            // cast below yields null if that is not one either.
            if (!(view is FrameworkElement))
            {
                view = GetView();
            }

            // Never passes the second-time flag, so the tips-allowed setting and the viewed filter
            // always apply.
            _onboardingMessageService.CheckViewMessages(view as FrameworkElement);
        }
    }
}
