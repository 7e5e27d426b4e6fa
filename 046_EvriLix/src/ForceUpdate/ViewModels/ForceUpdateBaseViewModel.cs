/*
 * Base for the force-update screens. It keeps the event aggregator, which subclasses use for their
 * own screen-switch and close messages, and a logger from the shared initializer. QuitApp
 * publishes a window close request on the UI thread, then records an Alert/Close analytics event.
 */
using Caliburn.Micro;
using EvriLix.Data.Client.Messages;
using EvriLix.Core.Analytics.Enums;
using EvriLix.AnalyticsUI.Interfaces;
using EvriLix.Logging.Interfaces;
using EvriLix.Logging;

namespace EvriLix.ForceUpdate.ViewModels
{
    public abstract class ForceUpdateBaseViewModel : Screen
    {
        protected readonly IEventAggregator EventAggregator;
        private readonly IAnalyticsService _analyticsService;

        protected readonly IMelranexLogger Logger = MelranexLoggerInitializer.GetInstance();

        protected ForceUpdateBaseViewModel(IEventAggregator eventAggregator, IAnalyticsService analyticsService)
        {
            EventAggregator = eventAggregator;
            _analyticsService = analyticsService;
        }

        public void QuitApp()
        {
            EventAggregator.PublishOnUIThread(new WindowCloseRequestedMessage());
            _analyticsService.FireEvent(AnalyticsCategory.Alert, AnalyticsAction.Close);
        }
    }
}
