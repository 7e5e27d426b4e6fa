/*
 * An empty message type; its type alone is the whole signal.
 */
namespace EvriLix.Sidebar.Messages
{
    public class DeleteRequestedMessage { }
}
