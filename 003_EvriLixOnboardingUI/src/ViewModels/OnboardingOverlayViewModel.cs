using Caliburn.Micro;

namespace EvriLix.OnboardingUI.ViewModels
{
    /// <summary>
    /// The layer over the whole shell on which the onboarding popups are shown.
    /// </summary>
    public class OnboardingOverlayViewModel : Screen
    {
    }
}
