/*
 * Conductor base that asks the onboarding message service for tips once its view loads. On
 * deactivation it publishes CloseActivePopupMessage so an open tip popup is closed.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using EvriLix.Data.Client.Messages;
using EvriLix.Services.OnboardingService.Contracts;

// ReSharper disable once CheckNamespace

namespace EvriLix.Services.OnboardingService
{
    public class OnboardingOneActive<T> : Conductor<T>.Collection.OneActive where T : class
    {
        private readonly IOnboardingMessageService _onboardingMessageService;
        private readonly IEventAggregator _eventAggregator;

        public OnboardingOneActive(IOnboardingMessageService onboardingMessageService, IEventAggregator eventAggregator)
        {
            _onboardingMessageService = onboardingMessageService;
            _eventAggregator = eventAggregator;
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // A view that is not a FrameworkElement becomes null here and is replaced by GetView
            // in ViewMessages.
            ViewMessages(view as FrameworkElement);
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            await base.OnDeactivateAsync(close, cancellationToken);
            _eventAggregator.PublishOnUIThread(new CloseActivePopupMessage());
        }

        protected void ViewMessages(FrameworkElement view, bool isRequestedSecondTime = false)
        {
            // The fallback runs on the calling thread, before switching to the UI dispatcher.
            if (view == null)
            {
                view = GetView() as FrameworkElement;
            }

            var dispatcher = System.Windows.Application.Current.Dispatcher;
            // Invoke waits only for the part of CheckViewMessages before its first await, since
            // that method is async void.
            if (!dispatcher.CheckAccess())
            {
                dispatcher.Invoke(() =>
                {
                    _onboardingMessageService.CheckViewMessages(view, isRequestedSecondTime);
                });
                return;
            }

            _onboardingMessageService.CheckViewMessages(view, isRequestedSecondTime);
        }
    }
}
