/*
 * Message with no data; handlers can only react to its type.
 */
namespace EvriLix.CloudShareWizard.Messages
{
    public class RevokeCloudTokenMessage
    {
        public RevokeCloudTokenMessage() { }
    }
}
