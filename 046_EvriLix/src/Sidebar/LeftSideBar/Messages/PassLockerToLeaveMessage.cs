/*
 * Message handing over the sidebar row view model of the locker to leave, read-only once built.
 */
using EvriLix.Sidebar.LeftSideBar.ViewModels;

namespace EvriLix.Sidebar.LeftSideBar.Messages
{
    public class PassLockerToLeaveMessage
    {
        public SideBarItemViewModel Item { get; }

        public PassLockerToLeaveMessage(SideBarItemViewModel item)
        {
            Item = item;
        }
    }
}
