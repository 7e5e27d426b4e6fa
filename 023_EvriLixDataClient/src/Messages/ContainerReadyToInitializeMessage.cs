/*
 * Payload-free message, a distinct type from ContainerReadyForInitializationMessage.
 */
namespace EvriLix.Data.Client.Messages
{
    public class ContainerReadyToInitializeMessage
    {
        public ContainerReadyToInitializeMessage()
        {
        }
    }
}
