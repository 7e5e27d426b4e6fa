/*
 * Carries no data, so its type is the only thing it conveys.
 */
namespace EvriLix.OnboardingUI.Messages
{
    public class FilePreviewedMessage
    {
        public FilePreviewedMessage()
        {
        }
    }
}
