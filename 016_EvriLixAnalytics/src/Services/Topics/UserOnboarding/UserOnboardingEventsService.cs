/*
 * Turns onboarding screen and popup interactions, received as gRPC calls, into UserOnboarding
 * analytics events that complete synchronously. Simple screen actions fire an event with no label.
 * The popup methods share GetLabel, which maps isFromWelcomeScreen to one of two labels, and they
 * pass popupName as an extra argument. Because of this, one popup can be counted separately
 * depending on where the flow started.
 */
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Topics.UserOnboarding;
using System.Threading.Tasks;

namespace EvriLix.Analytics.Services.Topics.UserOnboarding
{
    [GrpcService]
    public class UserOnboardingEventsService : IUserOnboardingEventsService
    {
        /// <summary>
        /// Uses the caller's popupName as the label. SkipOnboardingScreenActionIntro fires the same
        /// action with the fixed IntroScreen label instead.
        /// </summary>
        public Task SkipOnboardingScreenAction(string popupName)
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.UserOnboarding, AnalyticsAction.SkipOnboardingScreenAction, popupName);
            return Task.CompletedTask;
        }

        public Task SkipOnboardingScreenActionIntro()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.UserOnboarding, AnalyticsAction.SkipOnboardingScreenAction, AnalyticsLabel.IntroScreen);
            return Task.CompletedTask;
        }

        public Task DoneOnboardingFlowClickAction()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.UserOnboarding, AnalyticsAction.DoneOnboardingFlowClickAction);
            return Task.CompletedTask;
        }

        public Task RecoveryKeyScreen()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.UserOnboarding, AnalyticsAction.RecoveryKeyScreen);
            return Task.CompletedTask;
        }

        public Task RecoveryKeyCopy()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.UserOnboarding, AnalyticsAction.RecoveryKeyCopy);
            return Task.CompletedTask;
        }

        public Task WelcomeScreenDisplayed()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.UserOnboarding, AnalyticsAction.WelcomeScreenDisplayed);
            return Task.CompletedTask;
        }

        public Task WelcomeScreenOnboardingStarted()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.UserOnboarding, AnalyticsAction.WelcomeScreenOnboardingStarted);
            return Task.CompletedTask;
        }

        public Task WelcomeScreenOnboardingSkipped()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.UserOnboarding, AnalyticsAction.WelcomeScreenOnboardingSkipped);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The label shows which flow the popup belongs to, and popupName is passed after it. For
        /// example, isFromWelcomeScreen true gives label IntroScreen plus the popup's name.
        /// </summary>
        public Task OnboardingPopupDisplayed(string popupName, bool isFromWelcomeScreen)
        {
            var analyticsLabel = GetLabel(isFromWelcomeScreen);
            AnalyticsTriggers.FireEvent(AnalyticsCategory.UserOnboarding, AnalyticsAction.OnboardingPopupDisplayed, analyticsLabel, popupName);
            return Task.CompletedTask;
        }

        public Task OnboardingPopupActionDone(string popupName, bool isFromWelcomeScreen)
        {
            var analyticsLabel = GetLabel(isFromWelcomeScreen);
            AnalyticsTriggers.FireEvent(AnalyticsCategory.UserOnboarding, AnalyticsAction.OnboardingPopupActionDone, analyticsLabel, popupName);
            return Task.CompletedTask;
        }

        public Task OnboardingPopupSkipped(string popupName, bool isFromWelcomeScreen)
        {
            var analyticsLabel = GetLabel(isFromWelcomeScreen);
            AnalyticsTriggers.FireEvent(AnalyticsCategory.UserOnboarding, AnalyticsAction.OnboardingPopupSkipped, analyticsLabel, popupName);
            return Task.CompletedTask;
        }

        public Task OnboardingClosed(string popupName, bool isFromWelcomeScreen)
        {
            var analyticsLabel = GetLabel(isFromWelcomeScreen);
            AnalyticsTriggers.FireEvent(AnalyticsCategory.UserOnboarding, AnalyticsAction.OnboardingClosed, analyticsLabel, popupName);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Note the mismatch in names: OnboardingFinished fires the OnboardingDone action, not an
        /// action named after the method.
        /// </summary>
        public Task OnboardingFinished(string popupName, bool isFromWelcomeScreen)
        {
            var analyticsLabel = GetLabel(isFromWelcomeScreen);
            AnalyticsTriggers.FireEvent(AnalyticsCategory.UserOnboarding, AnalyticsAction.OnboardingDone, analyticsLabel, popupName);
            return Task.CompletedTask;
        }

        /// <summary>
        /// true maps to IntroScreen, the same label the intro skip event uses, and false maps to
        /// OnboardingStandard. Every popup method depends on this mapping, so changing it changes
        /// all of their labels.
        /// </summary>
        private AnalyticsLabel GetLabel(bool isFromWelcomeScreen)
        {
            return isFromWelcomeScreen
                ? AnalyticsLabel.IntroScreen
                : AnalyticsLabel.OnboardingStandard;
        }
    }
}
