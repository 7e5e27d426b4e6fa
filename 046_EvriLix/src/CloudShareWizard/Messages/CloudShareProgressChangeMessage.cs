/*
 * Wraps one ProgressMessage, which only the constructor sets because the property setter is
 * private.
 */
using EvriLix.CloudIntegration.Models;

namespace EvriLix.CloudShareWizard.Messages
{
    public class CloudShareProgressChangeMessage
    {
        public ProgressMessage Message { get; private set; }

        public CloudShareProgressChangeMessage(ProgressMessage message)
        {
            Message = message;
        }
    }
}
