using Caliburn.Micro;

namespace EvriLix.OnboardingUI.ViewModels
{
    /// <summary>
    /// The onboarding's place in the command bar (CommandBarViewModel shows it beside the navigation
    /// arrows).
    /// </summary>
    public class EndOnboardingViewModel : Screen
    {
    }
}
