/*
 * Declares onboarding operations. Through ICommonRecoveryKeyEvents, implementers must also supply
 * that interface's members. Three parameterless operations cover the welcome screen.
 */
using System.Threading.Tasks;
using EvriLix.Core.Topics.Common.RecoveryKeyEvents;
namespace EvriLix.Core.Topics.UserOnboarding
{
    public interface IUserOnboardingEventsService : ICommonRecoveryKeyEvents
    {
        Task WelcomeScreenDisplayed();
        Task WelcomeScreenOnboardingStarted();
        Task WelcomeScreenOnboardingSkipped();
        /// <summary>
        /// The five popup operations share one signature: the popup name plus a flag for whether
        /// the flow began at the welcome screen.
        /// </summary>
        Task OnboardingPopupDisplayed(
            string popupName,
            bool isFromWelcomeScreen
        );
        Task OnboardingPopupActionDone(
            string popupName,
            bool isFromWelcomeScreen
        );
        Task OnboardingPopupSkipped(
            string popupName,
            bool isFromWelcomeScreen
        );
        Task OnboardingClosed(
            string popupName,
            bool isFromWelcomeScreen
        );
        Task OnboardingFinished(
            string popupName,
            bool isFromWelcomeScreen
        );
    }
}
