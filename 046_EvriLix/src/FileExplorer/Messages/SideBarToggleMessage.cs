/*
 * Carries the sidebar's visibility, whether its actions are disabled (default false) and whether
 * to animate the change (default true).
 */
namespace EvriLix.FileExplorer.Messages
{
    public class SideBarToggleMessage
    {
        public bool IsSidebarVisible { get; }
        public bool IsSidebarActionsDisabled { get; }
        public bool UseAnimation { get; }

        public SideBarToggleMessage(bool isSidebarVisible, bool isSidebarActionsDisabled = false, bool useAnimation = true)
        {
            IsSidebarVisible = isSidebarVisible;
            IsSidebarActionsDisabled = isSidebarActionsDisabled;
            UseAnimation = useAnimation;
        }
    }
}
