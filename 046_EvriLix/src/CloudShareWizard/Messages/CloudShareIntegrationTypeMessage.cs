/*
 * Names one cloud integration; the wizard container publishes it for Dropbox or Google Drive when
 * a share starts.
 */
using EvriLix.CloudIntegration.Enums;

namespace EvriLix.CloudShareWizard.Messages
{
    public class CloudShareIntegrationTypeMessage
    {
        public IntegrationsEnum Integration { get; set; }

        public CloudShareIntegrationTypeMessage(IntegrationsEnum integration)
        {
            Integration = integration;
        }
    }
}
