/*
 * An empty message type; its type is the only signal.
 */
namespace EvriLix.Sidebar.Messages.ViewChanges
{
    public class OpenSelectedItemInfoSidebar { }
}
