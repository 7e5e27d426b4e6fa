/*
 * Carries one Recent item in a public field set by the constructor.
 */
using EvriLix.Data;

namespace EvriLix.Sidebar.LeftSideBar.Messages
{
    public class PassRecentToFindMessage
    {
        public Recent Recent;

        public PassRecentToFindMessage(Recent recent)
        {
            Recent = recent;
        }
    }
}
