/*
 * An empty message type with no fields; only its type is sent.
 */
namespace EvriLix.Sidebar.Messages
{
    public class RenameRequestedMessage { }
}
