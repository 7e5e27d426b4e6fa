namespace EvriLix.FileExplorer.Messages
{
    /// <summary>
    /// Visibility and whether sidebar actions are disabled are sent together.
    /// </summary>
    public class SideBarToggleMessage
    {
        public bool IsSidebarVisible { get; }
        public bool IsSidebarActionsDisabled { get; }

        public SideBarToggleMessage(bool isSidebarVisible, bool isSidebarActionsDisabled)
        {
            IsSidebarVisible = isSidebarVisible;
            IsSidebarActionsDisabled = isSidebarActionsDisabled;
        }
    }
}
