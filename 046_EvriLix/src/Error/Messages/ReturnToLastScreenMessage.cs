/*
 * An empty message type with no data; its type alone carries meaning.
 */
namespace EvriLix.Error.Messages
{
    public class ReturnToLastScreenMessage
    {
    }
}
