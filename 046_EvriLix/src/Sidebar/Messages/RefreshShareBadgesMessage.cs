/*
 * Empty message type whose arrival alone is the signal; it carries no data.
 */
namespace EvriLix.Sidebar.Messages
{
    public class RefreshShareBadgesMessage
    {
        public RefreshShareBadgesMessage()
        {
        }
    }
}
