namespace EvriLix.OnboardingUI.Models
{
    /// <summary>
    /// Who gets an onboarding popup, in the config (by name).
    /// </summary>
    public enum PopupEntitlement
    {
        Everyone
    }
}
