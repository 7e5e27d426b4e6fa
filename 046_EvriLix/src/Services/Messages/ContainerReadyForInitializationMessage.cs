/*
 * Empty class with no fields or members, so only its type carries meaning.
 */
namespace EvriLix.Services.Messages
{
    public class ContainerReadyForInitializationMessage
    {
    }
}
