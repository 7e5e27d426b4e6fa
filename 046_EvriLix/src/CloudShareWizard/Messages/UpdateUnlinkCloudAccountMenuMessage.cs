/*
 * Carries an optional integration; constructing it with no argument leaves Integration null.
 */
using EvriLix.CloudIntegration.Enums;

namespace EvriLix.CloudShareWizard.Messages
{
    public class UpdateUnlinkCloudAccountMenuMessage
    {
        public IntegrationsEnum? Integration { get; set; }

        public UpdateUnlinkCloudAccountMenuMessage(IntegrationsEnum? integration = null)
        {
            Integration = integration;
        }
    }
}
