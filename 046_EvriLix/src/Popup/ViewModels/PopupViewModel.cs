using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using EvriLix.AnalyticsUI.Interfaces;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Data.Enums;
using EvriLix.Popup.Messages;

namespace EvriLix.Popup.ViewModels
{
    /// <summary>
    /// One onboarding tip, shown beside its target: its next button shows the next queued tip, or
    /// finishes the tour on the last one; its close button skips the tour.
    /// </summary>
    public class PopupViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IAnalyticsService _analyticsService;
        private bool _isOpen;

        public PopupViewModel(IEventAggregator eventAggregator, IAnalyticsService analyticsService)
        {
            _eventAggregator = eventAggregator;
            _analyticsService = analyticsService;
        }

        public string Title { get; set; }
        public string Description { get; set; }
        public string Step { get; set; }
        public FrameworkElement PlacementTarget { get; set; }
        public PlacementEnum Placement { get; set; }
        public double CustomHorizontalOffset { get; set; }
        public double CustomVerticalOffset { get; set; }
        public string PopupName { get; set; }
        public bool IsLastPopup { get; set; }

        public bool IsOpen
        {
            get => _isOpen;
            set => Set(ref _isOpen, value);
        }

        public async Task NextTip()
        {
            if (!IsLastPopup)
            {
                _eventAggregator.PublishOnUIThread(new NextPopupMessage());
                IsOpen = false;
                await TryCloseAsync();
                return;
            }

            _analyticsService.FireEvent(AnalyticsCategory.UserOnboarding, AnalyticsAction.DoneOnboardingFlowClickAction, PopupName);
            await Close(true);
        }

        /// <summary>
        /// closedByApp is false only for the user's close button, which is counted as a skip.
        /// IsOpen is cleared first so the popup hides before the screen is closed.
        /// </summary>
        public async Task Close(bool closedByApp = false)
        {
            if (!closedByApp)
            {
                _analyticsService.FireEvent(AnalyticsCategory.UserOnboarding, AnalyticsAction.SkipOnboardingScreenAction, PopupName);
            }

            IsOpen = false;
            _eventAggregator.PublishOnUIThread(new OnboardingStatusToggled(false));
            await TryCloseAsync();
        }
    }
}
