/*
 * Message with one settable flag, IsFromWelcomeScreen, which starts out false.
 */
namespace EvriLix.OnboardingUI.Messages
{
    public class StartOnboardingMessage
    {
        public StartOnboardingMessage() {
            IsFromWelcomeScreen = false;
        }

        public bool IsFromWelcomeScreen { get; set; }
    }
}
