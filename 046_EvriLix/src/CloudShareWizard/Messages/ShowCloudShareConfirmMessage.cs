/*
 * Data-free message; the wizard container reacts by activating the confirm screen and logging
 * analytics.
 */
namespace EvriLix.CloudShareWizard.Messages
{
    public class ShowCloudShareConfirmMessage
    {
        public ShowCloudShareConfirmMessage() { }
    }
}
