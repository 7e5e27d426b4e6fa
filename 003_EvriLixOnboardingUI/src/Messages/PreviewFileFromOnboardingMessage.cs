/*
 * Immutable message that carries a single file name, set once in the constructor.
 */
namespace EvriLix.OnboardingUI.Messages
{
    public class PreviewFileFromOnboardingMessage
    {
        public PreviewFileFromOnboardingMessage(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
