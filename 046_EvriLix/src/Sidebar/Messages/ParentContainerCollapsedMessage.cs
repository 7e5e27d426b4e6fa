/*
 * Carries one flag, which LockerInfoViewModel copies into its ParentCollapsed property.
 */
namespace EvriLix.Sidebar.Messages
{
    public class ParentContainerCollapsedMessage
    {
        public bool Collapsed { get; set; }

        public ParentContainerCollapsedMessage(bool collapsed)
        {
            Collapsed = collapsed;
        }
    }
}
