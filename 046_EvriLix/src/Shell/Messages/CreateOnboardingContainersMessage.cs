/*
 * Empty message type whose arrival alone is the signal; it carries no data.
 */
namespace EvriLix.Shell.Messages
{
    public class CreateOnboardingContainersMessage
    {
        public CreateOnboardingContainersMessage()
        {
        }
    }
}
