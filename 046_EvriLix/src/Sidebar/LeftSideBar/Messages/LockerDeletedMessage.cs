/*
 * Empty message type whose arrival alone is the signal; it carries no data.
 */
namespace EvriLix.Sidebar.LeftSideBar.Messages
{
    public class LockerDeletedMessage
    {
        public LockerDeletedMessage()
        {
        }
    }
}
