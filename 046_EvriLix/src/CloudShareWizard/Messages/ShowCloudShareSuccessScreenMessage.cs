/*
 * Carries the share URL; the container then shows the success screen, which displays this URL.
 */
namespace EvriLix.CloudShareWizard.Messages
{
    public class ShowCloudShareSuccessScreenMessage
    {
        public string ShareUrl { get; set; }

        public ShowCloudShareSuccessScreenMessage(string shareUrl)
        {
            ShareUrl = shareUrl;
        }
    }
}
