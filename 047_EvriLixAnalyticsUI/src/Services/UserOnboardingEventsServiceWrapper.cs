using System.Threading.Tasks;
using EvriLix.Core.Topics.UserOnboarding;
using EvriLix.Data.Client.Contracts;
using EvriLix.SystemBase.Utils;

namespace EvriLix.AnalyticsUI.Services
{
    /// <summary>
    /// The onboarding events of the client's screens, handed to the tray's IUserOnboardingEventsService: the
    /// popup events carry whether the onboarding running now was started from the welcome screen.
    /// </summary>
    [AppScope(Scope.Ai, AppUsing.ClientInstance)]
    public class UserOnboardingEventsServiceWrapper : IUserOnboardingEventsServiceWrapper
    {
        private const string SharePopupName = "shareLockers";

        private readonly IUserOnboardingEventsService _userOnboardingEventsService;
        private bool _isFromWelcomeScreen;

        public UserOnboardingEventsServiceWrapper(IUserOnboardingEventsService userOnboardingEventsService)
        {
            _userOnboardingEventsService = userOnboardingEventsService;
        }

        public Task WelcomeScreenDisplayed() => _userOnboardingEventsService.WelcomeScreenDisplayed();

        public Task WelcomeScreenOnboardingStarted()
        {
            _isFromWelcomeScreen = true;
            return _userOnboardingEventsService.WelcomeScreenOnboardingStarted();
        }

        public Task WelcomeScreenOnboardingSkipped()
        {
            _isFromWelcomeScreen = false;
            return _userOnboardingEventsService.WelcomeScreenOnboardingSkipped();
        }

        public Task OnboardingPopupDisplayed(string popupName) =>
            _userOnboardingEventsService.OnboardingPopupDisplayed(popupName, _isFromWelcomeScreen);

        public Task OnboardingPopupActionDone(string popupName) =>
            _userOnboardingEventsService.OnboardingPopupActionDone(popupName, _isFromWelcomeScreen);

        public Task OnboardingPopupSkipped(string popupName) =>
            _userOnboardingEventsService.OnboardingPopupSkipped(popupName, _isFromWelcomeScreen);

        /// <summary>
        /// The share step is the onboarding's shareLockers popup.
        /// </summary>
        public Task OnboardingShareActionDone() => OnboardingPopupActionDone(SharePopupName);
    }
}
