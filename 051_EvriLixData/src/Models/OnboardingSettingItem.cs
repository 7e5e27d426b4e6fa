namespace EvriLix.Data.Models
{
    /// <summary>
    /// An onboarding tip as the remote config gives it (IFirebaseConfigManager.OnboardingItems).
    /// </summary>
    public class OnboardingSettingItem : OnboardingItem
    {
    }
}
