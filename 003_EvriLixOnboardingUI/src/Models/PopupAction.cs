namespace EvriLix.OnboardingUI.Models
{
    /// <summary>
    /// The action of an onboarding popup in the config (by name): Empty only closes it, Preview opens the
    /// uploaded file.
    /// </summary>
    public enum PopupAction
    {
        Empty,
        Preview
    }
}
