/*
 * Starts a share for one integration: the container checks the token and chooses a screen, and the
 * success screen records it.
 */
using EvriLix.CloudIntegration.Enums;

namespace EvriLix.CloudShareWizard.Messages
{
    public class InitializeCloudShareMessage
    {
        public IntegrationsEnum Integration { get; set; }

        public InitializeCloudShareMessage(IntegrationsEnum integration)
        {
            Integration = integration;
        }
    }
}
