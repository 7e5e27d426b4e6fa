/*
 * An empty message type; its type is the only content it carries.
 */
namespace EvriLix.Sidebar.Messages
{
    public class ShowParentFolderInfo { }
}
