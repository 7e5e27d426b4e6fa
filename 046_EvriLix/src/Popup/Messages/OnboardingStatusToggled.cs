namespace EvriLix.Popup.Messages
{
    /// <summary>
    /// Published when a view's onboarding tips start (true) or stop (false).
    /// </summary>
    public class OnboardingStatusToggled
    {
        public OnboardingStatusToggled(bool isActive)
        {
            IsActive = isActive;
        }

        public bool IsActive { get; }
    }
}
