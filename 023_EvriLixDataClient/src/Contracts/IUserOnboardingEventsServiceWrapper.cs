/*
 * Seven asynchronous calls, one per onboarding event; the three popup calls take the popup's name
 * as a string.
 */
namespace EvriLix.Data.Client.Contracts;

using System.Threading.Tasks;

public interface IUserOnboardingEventsServiceWrapper
{
    Task WelcomeScreenDisplayed();

    Task WelcomeScreenOnboardingStarted();

    Task WelcomeScreenOnboardingSkipped();

    Task OnboardingPopupDisplayed(string popupName);

    Task OnboardingPopupActionDone(string popupName);

    Task OnboardingPopupSkipped(string popupName);

    Task OnboardingShareActionDone();
}
